/*
 * Editor tile that sends mouse clicks to Edt_Controller.runtime and shows its cell's type through
 * material and rotation.
 */
using System;
using UnityEngine;

public class Edt_Cell : MonoBehaviour {

    public Cell cell;

    void OnMouseDown()
    {
        Edt_Controller.runtime.CellClicked(this);
    }

    public void SetType(Cell.Type type, int additionalInfo)
    {
        GetComponent<Renderer>().material = Edt_Controller.runtime.GetCellMaterial(type, additionalInfo);
        cell.type = type;
        cell.additionalInfo = additionalInfo;

        var angles = Cell.GetRotation(type, additionalInfo);
        // Only the y and z from Cell.GetRotation are kept; x is always 90.
        angles.x = 90;
        transform.localRotation = Quaternion.Euler(angles);
    }
}
