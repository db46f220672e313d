/*
 * Plain item with an integer Id, Label, Description, IconUri and Data string. Equality and hashing
 * use only Id and Label, so two items that differ only in description, icon or data count as the
 * same item.
 */
namespace Quasavel.CodeReader
{
    public class NamedObject
    {
        public int Id { get; set; }

        public string Label { get; set; }

        public string Description { get; set; }

        public string IconUri { get; set; }

        public string Data { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a subclass instance never equals a base-class
            // instance.
            if (obj.GetType() != GetType()) return false;
            var item = obj as NamedObject;
            return (item.Id == Id && item.Label == Label);
        }

        public override int GetHashCode()
        {
            // From the same Id and Label that Equals compares, so equal objects hash alike.
            return Id ^ (Label != null ? Label.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
