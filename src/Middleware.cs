/*
 * One link in a chain: an override does its own step, then calls base.Execute to pass the invoice
 * on.
 */
namespace ZatcaCLR
{
    public abstract class Middleware
    {
        private Middleware next;

        public Middleware SetNext(Middleware next)
        {
            this.next = next;
            return next;
        }

        public virtual void Execute(EInvoice invoice)
        {
            if (next != null)
            {
                next.Execute(invoice);
            }
        }
    }
}
