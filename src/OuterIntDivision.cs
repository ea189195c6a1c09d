/*
 * Plain data holder pairing an Area with an integer divisionNumber.
 */
using UnityEngine;

public class OuterIntDivision
{
    public Area area { get; set; }
    public int divisionNumber { get; set; }
}
