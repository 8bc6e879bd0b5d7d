namespace DorreTor.Data
{
    /// <summary>
    /// Model of a CustomPageEx page: the page creates it from DateContexType and hands it the
    /// navigation's extra data on every Loaded and its leaving on every Unloaded.
    /// </summary>
    public class ViewModel : NotifyBaseClass
    {
        /// <summary>
        /// The page arrived; create is true when it was navigated to anew, false when it came back
        /// through the journal.
        /// </summary>
        public virtual void LoadState(object parameter, bool create)
        {
        }

        /// <summary>
        /// The page left; destroy is true when it is not kept for going back.
        /// </summary>
        public virtual void SaveState(bool destroy)
        {
        }
    }
}
