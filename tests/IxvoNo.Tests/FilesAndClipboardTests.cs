/*
 * Tests the standalone file-system IO component and the clipboard. FileSystemIOSimple needs a
 * localization object in Init, and Titles supplies one that returns keys unchanged and ignores
 * every write. The dialog-style methods read their answers from Console.In. For that reason,
 * UserPicksFilesThroughTheDialog swaps standard input for a StringReader and restores it in
 * finally. Settled turns a promise into an (ok, error) pair. The assertions read that pair right
 * after the handlers are attached, so they rely on the promises having settled by then.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using IxvoNo.Common;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.FileSystemIO.StandaloneIO;
using IxvoNo.Interfaces;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    public class FilesAndClipboardTests : TestEnvironment
    {
        private class Titles : IxvoNo.Interfaces.Legacy.ILocalization
        {
            /// <summary>
            /// Localize returns the enum member's name as its text.
            /// </summary>
            public string Localize(LocalizationKey key) => key.ToString();
            public string Get(string key) => key;
            public void Load(KeyValuePairs pairs) { }
            public void Save() { }
            public void Set(string key, string value) { }
            public void Remove(string key) { }
            public void RemoveAll() { }
        }

        private IFileSystemIO NewFileSystemIO()
        {
            // The data directory is created before the component exists, so saves into dataPath
            // have a folder to write into.
            Directory.CreateDirectory(dataPath);
            var io = new GameObject("FileSystemIO").AddComponent<FileSystemIOSimple>();
            io.Init(new Titles());
            return io;
        }

        [Fact]
        public void ClipboardGivesBackWhatWasCopied()
        {
            IClipboard clipboard = new GameObject("Clipboard").AddComponent<IxvoNo.Clipboard.Clipboard>();
            // An empty clipboard reports nothing from TryGet.
            Assert.False(clipboard.TryGet(out _));

            var texture = new Texture2D(2, 2);
            clipboard.Set(new ClipboardContent(texture));
            Assert.True(clipboard.TryGet(out var content));
            Assert.Equal(ClipboardContent.Type.Texture, content.type);
            // The clipboard returns the very texture that was copied, not a new one.
            Assert.Same(texture, content.texture);

            clipboard.Clear();
            Assert.False(clipboard.TryGet(out _));
        }

        [Fact]
        public void FilesAreSavedLoadedHashedAndDeleted()
        {
            var io = NewFileSystemIO();
            var path = Path.Combine(dataPath, "note.txt");

            Assert.True(Settled(io.SaveFile("hello", path, false)).ok);
            // With overwrite false, saving to an existing path fails. With true, the content is
            // replaced.
            Assert.False(Settled(io.SaveFile("again", path, false)).ok);
            Assert.True(Settled(io.SaveFile("hello again", path, true)).ok);

            FileWrapper file = null;
            // The Done callback sets file before the assertions run.
            io.LoadFile(path).Done(f => file = f);
            Assert.Equal("note.txt", file.FileName);
            Assert.Equal("hello again", System.Text.Encoding.UTF8.GetString(file.Body));

            byte[] hash = null;
            io.ComputeHashMD5(path).Done(h => hash = h);
            // The reported hash matches MD5 of the bytes that LoadFile returned.
            Assert.Equal(MD5.HashData(file.Body), hash);

            io.DeleteFile(path);
            Exception error = null;
            io.LoadFile(path).Fail(ex => error = ex);
            // Once the file is deleted, loading it fails with FileNotFoundException.
            Assert.IsType<FileNotFoundException>(error);
            io.ComputeHashMD5(path).Fail(ex => error = ex);
            Assert.IsType<FileNotFoundException>(error);
        }

        [Fact]
        public void UserPicksFilesThroughTheDialog()
        {
            var io = NewFileSystemIO();
            var image = new Texture2D(4, 3);
            File.WriteAllBytes(Path.Combine(dataPath, "picture.png"), image.EncodeToPNG());
            File.WriteAllText(Path.Combine(dataPath, "broken.png"), "not an image");
            var input = Console.In;
            try
            {
                // One input line per dialog call, in order. The first path is for the first
                // LoadUserImage, the broken PNG is for the second, "copy" is for SaveUserFile, and
                // the empty line answers LoadUserFile.
                Console.SetIn(new StringReader(Path.Combine(dataPath, "picture.png") + "\n" + Path.Combine(dataPath, "broken.png") + "\n" + Path.Combine(dataPath, "copy") + "\n\n"));
                Texture2D loaded = null;
                io.LoadUserImage().Done(t => loaded = t);
                // The loaded texture keeps the image's size and is named after its file.
                Assert.Equal((4, 3, "picture.png"), (loaded.width, loaded.height, loaded.name));
                Assert.IsType<IxvoNo.DTS.Exceptions.FailToReadImageException>(Settled(io.LoadUserImage()).error);

                Assert.True(Settled(io.SaveUserFile("text", "copy", "txt")).ok);
                // The "txt" extension is appended to the path that was typed in.
                Assert.Equal("text", File.ReadAllText(Path.Combine(dataPath, "copy.txt")));

                Exception error = null;
                io.LoadUserFile(new[] { "txt" }).Fail(ex => error = ex);
                // The empty input line makes LoadUserFile fail with OperationCanceledException.
                Assert.IsType<OperationCanceledException>(error);
            }
            finally
            {
                Console.SetIn(input);
            }
        }

        /// <summary>
        /// Starts at (false, null). If the promise has not settled when the handlers are attached,
        /// that starting value is what gets returned.
        /// </summary>
        private static (bool ok, Exception error) Settled(IxvoNo.Common.Promises.IPromise promise)
        {
            (bool, Exception) result = (false, null);
            promise.Done(() => result = (true, null)).Fail(ex => result = (false, ex));
            return result;
        }
    }
}
