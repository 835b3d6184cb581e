using System.Collections.Generic;

/// <summary>
/// The level as it is saved: the grid indexed cells[x][y] and a copy of the start cell.
/// </summary>
public class City
{
    public List<List<Cell>> cells;
    public Cell startCell;
}
