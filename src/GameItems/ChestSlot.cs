namespace GameItems
{
    /// <summary>
    /// A cell of the chest window (ChestPanel): a stack in the open chest (handlerId = the chest's id) or in the
    /// inventory (handlerId 0). A tap moves the stack to the other side.
    /// </summary>
    public class ChestSlot : BaseSlot
    {
        public override void InitializeSlot(int id, int count)
        {
            base.InitializeSlot(id, count);
            Show();
        }

        public override void InitializeSlot(int id, int count, int handlerId)
        {
            base.InitializeSlot(id, count, handlerId);
            Show();
        }

        private void Show()
        {
            isEmpty = false;
            image.sprite = GetItemSprite(items[0].id);
            SetActiveCountText(true);
            countText.text = items[0].count.ToString();
        }

        public override void SetActive()
        {
            ChestPanel.Instance.Move(this);
        }
    }
}
