using System.Collections.Generic;

namespace IXVEVO.SSF.Util
{
    /// <summary>
    /// A list made from the items passed in.
    /// </summary>
    public class ListOf<T> : List<T>
    {
        public ListOf(params T[] items) : base(items)
        {
        }
    }
}
