using DorreTor.Api;

namespace DorreTor.Data
{
    /// <summary>
    /// A topic: its pictures paged like a search, with the topic's description and its first
    /// picture as the page background.
    /// </summary>
    public class SpecialsData : SearchData
    {
        private string description;

        public string Description
        {
            set { this.Set<SpecialsData, string>(ref this.description, value, p => p.Description); }
            get { return this.description; }
        }

        protected override void Fill(ApiList list)
        {
            base.Fill(list);
            this.Description = list.description;
            if (list.data != null && list.data.Count > 0)
            {
                this.BackgroundImage = list.data[0].image.big;
            }
        }
    }
}
