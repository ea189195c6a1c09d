/*
 * Plain data holder for an ability type ID, a sign string and an integer value.
 */
using UnityEngine;

public class Ability
{
    public string abilityTypeID { get; set; }
    public string sign { get; set; }
    public int value { get; set; }
}
