/*
 * Holds an image as an id and a description plus two forms that fill each other in lazily: an
 * encoded file and a Unity texture. Either form can be the source. Reading ImageFile encodes a
 * missing file from the texture as PNG, and reading Texture decodes a missing texture from the
 * file bytes. Each getter caches what it builds in the struct. Since Image is a struct, the cached
 * value stays only in the copy whose property was read.
 */
using System;

using UnityEngine;

using IxvoNo.Common.Serialization;
using IxvoNo.Common;
using IxvoNo.Common.Extensions;

namespace IxvoNo.DTS
{
    /// <summary>
    /// Represents images in DTS (mostly used for textures).
    /// </summary>
    public struct Image
    {
		public GuidSerializable    id;
		public string   description;

		private FileWrapper   imageFile;
		private Texture2D   texture;

		/// <summary>
		/// Returns null when neither a file nor a texture exists.
		/// </summary>
		public FileWrapper ImageFile
		{
	        get
	        {
	            if ( imageFile == null &&
	                 texture != null )
	            {
	                imageFile = FileWrapper.FromTexturePNG(texture.name, texture);
	            }

	            return imageFile;
	        }
	    }

		/// <summary>
		/// Uses the file name and body for decoding; returns null when both forms are missing.
		/// </summary>
		public Texture2D Texture
		{
	        get
	        {
	            if ( texture == null &&
	                 imageFile != null )
	            {
	                texture = Texture2DExtensions.FromBytes(imageFile.FileName, imageFile.Body);
	            }
	            
	            return texture;
	        }
	    }
        /// <summary>
        /// True only once a texture exists, so it tells whether reading Texture would still have to
        /// decode.
        /// </summary>
        public bool TextureCreated { get { return texture != null; } }

		/// <summary>
		/// Wraps the bytes in a FileWrapper; the texture is built only when Texture is first read.
		/// </summary>
		public static Image Create(Guid id, string name, string description, byte[] body)
		{
			return new Image()
			{
				id = id,
				imageFile = FileWrapper.FromFileName(name, body),
				description = description,
			};
		}

		public static Image Create(Guid id, FileWrapper imageFile)
		{
			return new Image()
			{
				id = id,
				imageFile = imageFile
			};
		}

		/// <summary>
		/// Copies file, texture and description from origin under a new id. The file and texture
		/// objects are shared with origin, not duplicated.
		/// </summary>
		public static Image Create(Guid id, Image origin)
		{
			return new Image()
			{
				id = id,
				imageFile = origin.imageFile,
				texture = origin.texture,
				description = origin.description
			};
		}

		/// <summary>
		/// Gives the image a fresh random id.
		/// </summary>
		public static Image Create (FileWrapper imageFile)
		{
			return new Image()
			{
				id = Guid.NewGuid(),
				imageFile = imageFile
			};
		}

        public static Image Create(Texture2D texture)
        {
            return new Image()
            {
                id = Guid.NewGuid(),
                texture = texture
            };
        }
    }

}
