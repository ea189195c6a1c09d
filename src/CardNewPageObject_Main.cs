using UnityEngine;

/// <summary>
/// Marker component with no behaviour; its presence on an object is what matters.
/// </summary>
[System.Serializable()]
public class CardNewPageObject : MonoBehaviour
{
    public CardNewPageObject() : base()
    {
    }

    /// <summary>
    /// Empty and never called here, so it does nothing at runtime.
    /// </summary>
    public virtual void Main()
    {
    }
}
