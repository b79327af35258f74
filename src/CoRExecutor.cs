/*
 * Links middleware instances into a chain in the order they are added and runs an invoice from the
 * first one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace ZatcaCLR
{
    public class CoRExecutor
    {
        List<Middleware> COTs = new List<Middleware>();

        public CoRExecutor AddMiddleware<T>()
              where T : Middleware, new()
        {
            T ct = new T();
            if (COTs.Count > 0)
                COTs.Last().SetNext(ct);
            COTs.Add(ct);
            return this;
        }

        public void Execute(EInvoice invoice)
        {
            // At least one middleware must have been added, or indexing the empty list throws.
            COTs[0].Execute(invoice);
        }
    }
}
