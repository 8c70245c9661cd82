/*
 * Standalone file IO that shows the file browser's blocking open and save dialogs, starting in the
 * desktop folder, and turns their results into pooled deferred promises. Opening a file loads the
 * chosen path through the base class and rewraps it. Opening an image reuses that path with jpg,
 * jpeg and png filters and decodes the bytes into a texture. When Unity's loader gives an 8x8
 * texture for a JPEG, a managed decoder is tried instead. Saving asks for a path and hands the
 * body to the base save.
 */
using UnityEngine;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using System;
using Crosstales.FB;
using BitMiracle.Jpeg;
using IxvoNo.DTS.Exceptions;


namespace IxvoNo.FileSystemIO.StandaloneIO
{
    public class FileSystemIOSimple : FileSystemIO
    {
        /*
         This is the simplest IO implementation
         */

        protected override IPromise<FileWrapper> PlatformSpecificOpenUserFile(string[] expectedExtensions)
        {
            var p = Deferred<FileWrapper>.GetFromPool();

            var stringToDisplayInDialog = OpenFileDialogTitle;
            var defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            var defaultFileName = (string)null;
            // Set before each synchronous dialog call, which returns the chosen path directly
            // instead of through a callback.
            FileBrowser.Instance.AllowSyncCalls = true;
            var selectedFilePath = FileBrowser.Instance.OpenSingleFile(stringToDisplayInDialog, defaultPath, defaultFileName, expectedExtensions);

            // A null or empty path is treated as the user cancelling, so the promise rejects with
            // OperationCanceledException.
            if (string.IsNullOrEmpty(selectedFilePath))
                p.Reject(new OperationCanceledException());
            else
                base.LoadFile(selectedFilePath).Done((file) =>
                {
                    p.Resolve(FileWrapper.FromFullPath(file.FullPath, file.Body));
                }).Fail((ex) =>
                {
                    p.Reject(ex);
                });

            // When the dialog was cancelled, p is already rejected by the time it is returned.
            return p;
        }

        protected override IPromise<Texture2D> PlatformSpecificOpenUserImage()
        {
            Deferred<Texture2D> deferred = Deferred<Texture2D>.GetFromPool();

            this.PlatformSpecificOpenUserFile(new string[] { "jpg", "png", "jpeg" }).Done(file =>
            {
                string fullPath = file.FullPath;
                byte[] body = file.Body;

                try
                {
                    // A 2x2 placeholder is enough, because LoadImage resizes the texture to the
                    // image's own size on success.
                    Texture2D texture = new Texture2D(2, 2);
                    bool decoded = texture.LoadImage(body);

                    // check if it's invalid 8x8 texture
                    if (texture.width == 8 && texture.height == 8)
                    {
                        #region image is invalid (8x8), decompress manually
                        // decompress manually

                        // if it's a jpeg file use bitmiracle decompression method
                        if (fullPath.ToLower().EndsWith(".jpg") || fullPath.ToLower().EndsWith(".jpeg"))
                        {
                            int width, height;
                            // Decompress returns raw pixels and their size, which fill an RGBA32
                            // texture. Body is overwritten, so a later failure reports the
                            // decompressed bytes rather than the file bytes.
                            body = BitMiracle.Jpeg.Program.Decompress(body, out width, out height);

                            // image is decompressed so create a new texture
                            texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                            texture.LoadRawTextureData(body);
                            texture.Apply();
                            decoded = true;
                        }
                        #endregion
                    }

                    // The texture check uses Unity's object truth test.
                    if (texture && decoded)
                    {
                        // The name is the text after the last '/': "C:/pics/cat.png" gives
                        // "cat.png". With no '/', LastIndexOf returns -1 and the whole path is
                        // kept.
                        texture.name = fullPath.Substring(fullPath.LastIndexOf("/") + 1);
                        deferred.Resolve(texture);
                    }
                    else
                        throw new Exception("Both Unity native decompress method and BitMiracle failed");

                }
                catch (Exception ex)
                {
                    // Any failure, including the exception thrown just above, is wrapped with the
                    // path and bytes.
                    deferred.Reject(new FailToReadImageException(fullPath, body, ex));
                }
            }).Fail((ex) =>
            {
                deferred.Reject(ex);
            });


            return deferred;
        }

        protected override IPromise PlatformSpecificSaveUserFile(string defaultFileName, string extension, byte[] body)
        {
            var p = Deferred.GetFromPool();

            var stringToDisplayInDialog = SaveFileDialogTitle;
            var defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            FileBrowser.Instance.AllowSyncCalls = true;
            var selectedFilePath = FileBrowser.Instance.SaveFile(stringToDisplayInDialog, defaultPath, defaultFileName, new string[] { extension /*file extension should NOT contain leading period*/ });

            if (string.IsNullOrEmpty(selectedFilePath))
                p.Reject(new OperationCanceledException());
            else
                base.SaveFile(body, selectedFilePath, true).Done(() =>
                {
                    p.Resolve();
                }).Fail((ex) =>
                {
                    p.Reject(ex);
                });

            return p;
        }
    }
}
