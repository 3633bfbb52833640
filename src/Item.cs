using GameItems;

[System.Serializable]
public class Item
{
    /// <summary>
    /// id of the item
    /// </summary>
    public int id;

    /// <summary>
    /// Count of the item
    /// </summary>
    public int count;

    /// <summary>
    /// Rate of the item If no equals 0 - the rare is not using. 
    /// </summary>
    public float rate;

    /// <summary>
    /// discount in percent
    /// </summary>
    public int discountPercent;

    /// <summary>
    /// object handler by using this item
    /// </summary>
    public int handlerId;

    public string name = string.Empty;

    public int GetExp;


    public ItemSource Source { get; set; }

    public Item CreateCopy()
    {
        return (Item)this.MemberwiseClone();
    }


}
