// Stands in for P4.Net's P4PendingChangelist (P4API): a pending changelist made through
// P4Connection.CreatePendingChangelist.
namespace P4API
{
    public class P4PendingChangelist
    {
        public P4PendingChangelist(int number)
        {
            Number = number;
        }

        public int Number { get; private set; }
    }
}
