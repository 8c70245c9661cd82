/*
 * Converts sprites both ways between Unity sprites and the bank's sprite records, draining the
 * task's queue of remaining sprites. Packing writes a record only for a sprite the id generator
 * has not seen, so each Unity sprite is stored once. It refers to the texture by the texture
 * bank's id and keeps the pivot as a fraction of the rect. Unpacking rebuilds each record with
 * Sprite.Create and registers the new sprite under the record's id. Every dequeued sprite adds one
 * success to the aggregated result, skipped repeats included.
 */
using ProductCreator.Runtime.Bank.Transcoding;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity {
    internal static class Sprite {
        [ProductToBank]
        internal static TranscodeResult ProductToBank(ref ProductToBankTask task) {
            var aggregator = new TranscodeResultAggregator();
            while (task.remainingSprites.Count > 0) {
                var r = task.remainingSprites.Dequeue();
                
                
                // The lookup fails only for a sprite not yet seen, so only then is an id made and
                // a record added; a repeat falls through and still counts as a success.
                if (task.idGenerators.sprites.TryGetByUnityObject(r, out _).type != TranscodeResult.ResultType.Success) {
                    task.idGenerators.sprites.GenerateIdAndAdd(r, out var id);

                    // Unity's pivot is in pixels from the rect's lower left corner, and dividing
                    // by the rect's size stores a fraction: a pivot of (4, 2) in an 8x4 rect is
                    // kept as (0.5, 0.5).
                    task.result.sprites.Add(new ProductCreator.Runtime.Bank.Data.Sprite {
                        id = id,
                        textureId = task.textureBank.TextureToId(r.texture),
                        name = r.name,
                        rect = r.rect,
                        border = r.border,
                        pivot = new UnityEngine.Vector2(r.pivot.x / r.rect.width, r.pivot.y / r.rect.height),
                        pixelsPerUnit = r.pixelsPerUnit
                    });
                    
                }
                    
                aggregator.AddResult(TranscodeResult.Success);


            }

            return aggregator.GetAggregatedResult();
        }

        [BankToProduct]
        internal static TranscodeResult BankToProduct(ref BankToProductTask task) {
            var aggregator = new TranscodeResultAggregator();
            while (task.remainingSprites.Count > 0) {
                var spriteData = task.remainingSprites.Dequeue();
                

                // The texture comes back through the texture bank by the id that packing stored.
                var texture = task.textureBank.IdToTexture(spriteData.textureId);
                var rect = spriteData.rect;
                // a bank written before the pivot and the pixels per unit were kept holds 0 for both: the centre and 100, as then
                var pivot = spriteData.pixelsPerUnit > 0 ? spriteData.pivot : UnityEngine.Vector2.one * 0.5f;
                var pixelsPerUnit = spriteData.pixelsPerUnit > 0 ? spriteData.pixelsPerUnit : 100f;
                // Extrude and mesh type are not kept in the bank, so every sprite gets 0 and the
                // enum's default, which in Unity is FullRect.
                var extrude = 0u;
                var meshType = default(SpriteMeshType);
                var border = spriteData.border;
               
                
                // Create takes the pivot as a fraction and turns it back into pixels, which undoes
                // the division made when packing.
                var sprite = UnityEngine.Sprite.Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border);

                // The rebuilt sprite is registered under the id from the bank, not under a freshly
                // generated one.
                task.idGenerators.sprites.Add(spriteData.id, sprite);
                
                aggregator.AddResult(TranscodeResult.Success);
            }
            
            return aggregator.GetAggregatedResult();
        }
    }
}
