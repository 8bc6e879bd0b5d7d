namespace DorreTor.Data
{
    /// <summary>
    /// One ad link built from an item's clickto (SubjectViewModel.RequestAd): the text shown, the
    /// link opened, its key and the analyze url reported when it is clicked.
    /// </summary>
    public class AdData
    {
        public string Name { get; set; }

        public string Link { get; set; }

        public string Key { get; set; }

        public string Analyze { get; set; }
    }
}
