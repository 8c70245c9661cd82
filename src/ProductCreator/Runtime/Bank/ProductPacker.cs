/*
 * Rebuilds a product under a parent transform from data read out of the bank. It loads the
 * product's composite, wraps it in a task and runs every bank-to-product transcoder through Root.
 */
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Bank.Transcoding;
using ProductCreator.Runtime.Bank.Transcoding.Types.Unity;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Components;
using UnityEngine;

namespace ProductCreator.Runtime.Bank
{
    public static class ProductPacker
    {
        public static Product Unpack(SerializableGuid productId, Transform rootParent,
            IBankReader bankReader, ITextureBank textureBank)
        {
            // The reader supplies the product's whole composite up front; the task copies its
            // lists into queues that the transcoders drain.
            var task = new BankToProductTask(bankReader.ReadProductComposite(productId), rootParent, textureBank);

            if (!Root.TryTranscodeBankToProduct(ref task))
            {
                // The task carries the reason for the failure: a failed delegate bind, an
                // aggregated error, or the first item left unconsumed.
                throw task.exception;
            }

            return task.result;
        }
    }
}
