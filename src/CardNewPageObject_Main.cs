using UnityEngine;

/// <summary>
/// The card page's constructor and an empty Main; the page itself is in CardNewPageObject.cs.
/// </summary>
[System.Serializable()]
public partial class CardNewPageObject : MonoBehaviour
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
