/*
 * Provides a Unity component base that reads, writes, deletes and hashes files, leaving the
 * user-facing open and save dialogs to platform subclasses. Direct path operations call System.IO
 * synchronously and return promises that are already settled, turning most exceptions into
 * rejections. Loading a user image runs the subclass's open-file dialog and decodes the bytes into
 * a Texture2D. Decode failures are reported both through the returned promise and through the
 * OnFailToReadImage event. Localized dialog strings come from the service passed to Init, so Init
 * must run before any of them are read.
 */
using System;
using System.IO;
using UnityEngine;
using IxvoNo.Common;
using IxvoNo.Common.Extensions;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using IxvoNo.Interfaces.Legacy;
using ILocalization = IxvoNo.Interfaces.Legacy.ILocalization;

namespace IxvoNo.FileSystemIO
{
    public abstract class FileSystemIO : MonoBehaviour, IFileSystemIO
    {
        /// <summary>
        /// Starts with a no-op handler, so raising it needs no null check even with no subscribers.
        /// </summary>
        public event Action<FailToReadImageException> OnFailToReadImage = x => { };

        private ILocalization localization;

        protected string ImageFileUploaderWelcomeText
        {
            get
            {
                return localization.Localize(DTS.Enums.LocalizationKey.ImageFileUploaderWelcomeText);
            }
        }

        protected string ImageFileUploaderWrongFormatHeader
        {
            get
            {
                return localization.Localize(DTS.Enums.LocalizationKey.ImageFileUploaderWrongFormatHeader);
            }
        }

        protected string ImageFileUploaderWrongFormatText
        {
            get
            {
                return localization.Localize(DTS.Enums.LocalizationKey.ImageFileUploaderWrongFormatText);
            }
        }

        protected string OpenFileDialogTitle
        {
            get
            {
                return localization.Localize(DTS.Enums.LocalizationKey.OpenFileDialogTitle);
            }
        }

        protected string SaveFileDialogTitle
        {
            get
            {
                return localization.Localize(DTS.Enums.LocalizationKey.SaveFileDialogTitle);
            }
        }

        public void Init(ILocalization localization)
        {
            this.localization = localization;
        }

        public IPromise<FileWrapper> LoadUserFile(string[] expectedExtensions)
        {
            return PlatformSpecificOpenUserFile(expectedExtensions);
        }

        public IPromise<Texture2D> LoadUserImage()
        {
            var prom = PlatformSpecificOpenUserImage();
            // The handler is attached to the same promise that is returned, so callers still see
            // the rejection; only FailToReadImageException failures are also raised as the event.
            prom.Fail(ex =>
            {
                if (ex is FailToReadImageException)
                    OnFailToReadImage(ex as FailToReadImageException);
            });
            return prom;
        }

        public IPromise SaveUserFile(byte[] fileBody, string defaultFileName, string fileExtension)
        {
            return PlatformSpecificSaveUserFile(defaultFileName, fileExtension, fileBody);
        }

        public IPromise SaveUserFile(string fileBody, string defaultFileName, string fileExtension)
        {
            return SaveUserFile(fileBody.ToBytes(), defaultFileName, fileExtension);
        }

        public IPromise<FileWrapper> LoadFile(string filePath)
        {
            var result = Deferred<FileWrapper>.GetFromPool();
            // A missing file rejects with a message-less FileNotFoundException, while read errors
            // are wrapped in an IOException that keeps the path and the inner exception.
            if (File.Exists(filePath) == false)
                result.Reject(new FileNotFoundException());
            else
            {
                try
                {
                    var body = File.ReadAllBytes(filePath);
                    result.Resolve(FileWrapper.FromFullPath(filePath, body));
                }
                catch (Exception ex)
                {
                    result.Reject(new IOException("can't read file: " + filePath, ex));
                }
            }
            return result;
        }
      
        public IPromise SaveFile(byte[] fileBody, string filePath, bool allowOverwrite)
        {
            // File.Exists and File.Delete run outside the try, so an exception from them is thrown
            // to the caller instead of becoming a rejected promise.
            if (File.Exists(filePath))
            {
                if (allowOverwrite)
                    File.Delete(filePath);
                else
                    return Deferred.Rejected(new IOException("file already exists: " + filePath));
            }
            try
            {
                File.WriteAllBytes(filePath, fileBody);
                return Deferred.Resolved();
            }
            catch (Exception ex)
            {
                return Deferred.Rejected(new IOException("file can't be saved: " + filePath, ex));
            }
        }

        public IPromise SaveFile(string fileBody, string filePath, bool allowOverwrite)
        {
            return SaveFile(fileBody.ToBytes(), filePath, allowOverwrite);
        }

        public IPromise DeleteFile(string filePath)
        {
            // Resolves whether or not the file existed, so repeated calls succeed.
            if (File.Exists(filePath))
                File.Delete(filePath);
            return Deferred.Resolved();
        }

        public IPromise DeleteDirectory(string fullPath)
        {
            if (Directory.Exists(fullPath))
                Directory.Delete(fullPath, true);
            return Deferred.Resolved();
        }

        public IPromise<byte[]> ComputeHashMD5(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    var hash = MD5Helper.ComputeHash(filePath);
                    return Deferred<byte[]>.Resolved(hash);
                }
                catch (Exception ex)
                {
                    return Deferred<byte[]>.Rejected(new IOException("can't read file: " + filePath, ex));
                }
            }
            else
            {
                return Deferred<byte[]>.Rejected(new FileNotFoundException("file not found: " + filePath));
            }
        }

        protected string Localize(DTS.Enums.LocalizationKey key)
        {
            return localization.Localize(key);
        }

        protected abstract IPromise<FileWrapper> PlatformSpecificOpenUserFile(string[] expectedExtensions);
        protected abstract IPromise PlatformSpecificSaveUserFile(string defaultFileName, string extension, byte[] body);

        protected virtual IPromise<Texture2D> PlatformSpecificOpenUserImage()
        {
            var result = Deferred<Texture2D>.GetFromPool();
            // The extensions are given without dots; the subclass decides how to match them.
            PlatformSpecificOpenUserFile(new[] { "jpg", "png", "jpeg" })
                .Done(file =>
                {
                    var path = file.FullPath;
                    try
                    {
                        // LoadImage replaces the 2x2 placeholder with the decoded image's real
                        // size and returns false when the bytes cannot be decoded.
                        var texture = new Texture2D(2, 2);
                        if (!texture.LoadImage(file.Body))
                            throw new IOException("can't decode image: " + path);
                        // For "a/b/cat.png", LastIndexOf gives 3, so the name is "cat.png". A path
                        // with no "/" gives -1 + 1 = 0 and keeps the whole string, and backslashes
                        // are not split.
                        texture.name = path.Substring(path.LastIndexOf("/") + 1);
                        result.Resolve(texture);
                    }
                    catch (Exception ex)
                    {
                        // Any decode or naming failure is wrapped with the path and raw bytes,
                        // which lets LoadUserImage forward it to OnFailToReadImage.
                        result.Reject(new FailToReadImageException(path, file.Body, ex));
                    }
                })
                .Fail(ex => result.Reject(ex));
            return result;
        }
    }
}
