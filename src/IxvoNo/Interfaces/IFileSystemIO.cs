/*
 * File access in two groups. Methods without a path (LoadUserFile, LoadUserImage, SaveUserFile)
 * form the first, and path-based load, save, delete and MD5 hashing form the second, each
 * returning a promise. Save methods come in byte-array and string overloads, and OnFailToReadImage
 * carries image read failures as exceptions.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Exceptions;
using UnityEngine;

namespace IxvoNo.Interfaces {

	public interface IFileSystemIO {

		event Action<FailToReadImageException> OnFailToReadImage;

		void Init (Legacy.ILocalization localization);

		IPromise<FileWrapper> LoadUserFile (string[] expectedExtensions);
		IPromise<Texture2D> LoadUserImage ();
		IPromise SaveUserFile (byte[] fileBody, string defaultFileName, string fileExtension);
		IPromise SaveUserFile (string fileBody, string defaultFileName, string fileExtension);

		IPromise<FileWrapper> LoadFile (string filePath);
		IPromise SaveFile (byte[] fileBody, string filePath, bool allowOverwrite);
		IPromise SaveFile (string fileBody, string filePath, bool allowOverwrite);
		IPromise DeleteFile (string filePath);
		IPromise DeleteDirectory (string fullPath);
		IPromise<byte[]> ComputeHashMD5 (string filePath);
		
	}

}
