/*
 * Pairs a shown value with the group it belongs to. Both are set by the constructor and stay
 * writable.
 */
namespace DorreTor.Data
{
    /// <summary>
    /// 列表末尾的附加项（如“查看更多”）：显示的内容和它所属的分组
    /// </summary>
    public class MoreItem<T1, T2>
    {
        public MoreItem(T1 name, T2 parent)
        {
            this.name = name;
            this.parent = parent;
        }

        public T1 name { get; set; }

        public T2 parent { get; set; }
    }
}
