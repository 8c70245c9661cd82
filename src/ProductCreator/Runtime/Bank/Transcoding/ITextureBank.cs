/*
 * Two-way mapping between Texture2D objects and the guids stored in bank data.
 */
using UnityEngine;
using ProductCreator.Runtime.Shared;

namespace ProductCreator.Runtime.Bank.Transcoding{
  public interface ITextureBank{
    SerializableGuid TextureToId (Texture2D texture2d);
    Texture2D IdToTexture (SerializableGuid textureId);
  }
}
