/*
 * One pager: its name is fixed at construction; its number and maximum priority can change.
 */
namespace AlneZo.DataClasses
{
    public class Pager
    {
        public string PagerName { get; private set; }
        public string PagerPhoneNumber { get; set; } = "";
        public byte MaxPriority { get; set; }

        public Pager(string _name)
        {
            PagerName = _name;
        }
    }
}
