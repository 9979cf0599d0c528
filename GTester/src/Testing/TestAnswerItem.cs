namespace GTester.Testing
{
    /// <summary>
    /// One answer of a test item; Tag holds what the item type keeps with it (points, a cell or
    /// a category).
    /// </summary>
    public class TestAnswerItem
    {
        public TestAnswerItem()
            : this("")
        {
        }

        public TestAnswerItem(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
        public object Tag { get; set; }
    }
}
