/*
 * A named pager group; its Pagers list starts empty and callers fill it.
 */
using System.Collections.Generic;

namespace AlneZo.DataClasses
{
    public class PagerGroup
    {
        public string GroupName { get; private set; }
        public List<Pager> Pagers { get; } = new List<Pager>();

        public PagerGroup(string _name)
        {
            GroupName = _name;
        }
    }
}
