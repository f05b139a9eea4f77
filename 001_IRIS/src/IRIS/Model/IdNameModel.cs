/*
 * An id-and-name model whose fval setter raises a change notification only when the value actually
 * changes.
 */
namespace IRIS.Model
{
    public class IdNameModel: Notifier
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public int ival { get; set; }
        public float fval { get { return _fval; } set { if (_fval != value) { _fval = value; NotifyPropertyChangedNew("fval"); } } }

        public float _fval;
    }

}
