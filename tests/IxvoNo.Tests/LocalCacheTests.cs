/*
 * Tests the local cache's stores: a typed store with one JSON file per type, a custom store of
 * named files, and smart caches that hold items in memory and on disk, either many by key or a
 * single one, as JSON or through a binary converter. NewLocalCache builds a fresh component from
 * the GlobalConfig resource each time. So when a second instance finds a value, the value was
 * written to disk. Team builds a TeamInfo that tests compare with TeamInfo.Equals after a round
 * trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxvoNo.Common.Extensions;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.Interfaces;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    public class LocalCacheTests : TestEnvironment
    {
        private static ILocalCache NewLocalCache()
        {
            var localCache = new GameObject("LocalCache").AddComponent<IxvoNo.LocalCache.LocalCache>();
            localCache.Init(Resources.Load<GlobalConfig>("GlobalConfig"));
            return localCache;
        }

        private static TeamInfo Team(string name) => new TeamInfo(new TeamCreationKit { id = Guid.NewGuid(), ownerId = Guid.NewGuid(), name = name, showDocuments = true })
        {
            teammates = new List<TeamInfo.Teammate>(),
            clientIds = new List<Common.Serialization.GuidSerializable> { Guid.NewGuid() }
        };

        [Fact]
        public void TypedCacheKeepsAnObjectPerTypeOnDisk()
        {
            NewLocalCache().Typed.Save(new TestTools { ipv4NetworkEnabled = false });

            var typed = NewLocalCache().Typed;
            Assert.True(typed.TryLoad(out TestTools loaded));
            Assert.False(loaded.ipv4NetworkEnabled);
            // The typed store writes under TypedCache, then 1.0.0, using the type's full name plus
            // .json as the file name.
            Assert.True(File.Exists(Path.Combine(dataPath, "TypedCache", "1.0.0", "IxvoNo.Configuration.TestTools.json")));

            // Update receives the stored object and saves what the function returns, and a fresh
            // cache instance sees the change.
            typed.Update<TestTools>(tools => { tools.ipv4NetworkEnabled = true; return tools; });
            Assert.True(NewLocalCache().Typed.TryLoad(out loaded) && loaded.ipv4NetworkEnabled);

            typed.Delete<TestTools>();
            Assert.False(typed.Exists<TestTools>());
            Assert.False(NewLocalCache().Typed.TryLoad(out loaded));
            // A failed TryLoad sets the out value to null.
            Assert.Null(loaded);
        }

        [Fact]
        public void CustomCacheKeepsNamedFiles()
        {
            var team = Team("Builders");
            var custom = NewLocalCache().Custom;
            custom.Save("team.json", team);
            custom.Save("body.bin", new byte[] { 1, 2, 3 });

            custom = NewLocalCache().Custom;
            Assert.True(custom.TryLoad("team.json", out TeamInfo loaded));
            Assert.True(TeamInfo.Equals(team, loaded));
            Assert.True(custom.TryLoad("body.bin", out byte[] body));
            Assert.Equal(new byte[] { 1, 2, 3 }, body);
            // Custom files are stored under 1.0.0 then CustomCache, using the given name.
            Assert.True(File.Exists(Path.Combine(dataPath, "1.0.0", "CustomCache", "body.bin")));

            custom.Delete("team.json");
            Assert.False(custom.TryLoad("team.json", out loaded));
            Assert.False(custom.TryLoad("missing.bin", out body));
        }

        [Fact]
        public void SmartCacheMultiJsonKeepsItemsByIdInMemoryAndOnDisk()
        {
            var team = Team("Sales");
            // The "{0}" in the pattern is filled with each item's key to name its file.
            var cache = NewLocalCache().CreateSmartCacheMultiJson<TeamInfo>("team-{0}.json");
            cache.Save(team.id.ToString(), team);
            // Save also keeps the item in memory.
            Assert.True(cache.TryLoadFromMemory(team.id.ToString(), out var fromMemory) && TeamInfo.Equals(team, fromMemory));

            cache.ClearMemoryCache();
            // After ClearMemoryCache, only the disk copy remains.
            Assert.False(cache.TryLoadFromMemory(team.id.ToString(), out _));
            Assert.True(cache.TryLoadFromDisk(team.id.ToString(), out var fromDisk) && TeamInfo.Equals(team, fromDisk));

            // Edit writes the changed item to disk, as a reopened cache reading "Renamed" shows.
            cache.Edit(team.id.ToString(), t => { t.name = "Renamed"; return t; });
            var reopened = NewLocalCache().CreateSmartCacheMultiJson<TeamInfo>("team-{0}.json");
            Assert.True(reopened.TryLoadFromDisk(team.id.ToString(), out fromDisk));
            Assert.Equal("Renamed", fromDisk.name);

            reopened.Delete(team.id.ToString());
            Assert.False(reopened.ExistsOnDisk(team.id.ToString()));
        }

        [Fact]
        public void SmartCacheSingleTrustsOnlyFreshMemory()
        {
            var cache = NewLocalCache().CreateSmartCacheSingleJson<TeamsList>("teams_list.json");
            // Nothing is on disk before the first save.
            Assert.False(cache.TryLoadFromDisk(out _));
            cache.Save(new TeamsList());

            var reopened = NewLocalCache().CreateSmartCacheSingleJson<TeamsList>("teams_list.json");
            // A new instance finds the saved list on disk but not in memory. Memory only holds
            // what that instance itself saved or was given.
            Assert.True(reopened.TryLoadFromDisk(out _));
            Assert.False(reopened.TryLoadFromMemory(out _));
            // CacheInMemoryOnly fills memory, so TryLoadFromMemory now succeeds.
            reopened.CacheInMemoryOnly(new TeamsList());
            Assert.True(reopened.TryLoadFromMemory(out _));
        }

        [Fact]
        public void SmartCacheBinaryStoresTexturesAsPng()
        {
            var destroyed = new List<Texture2D>();
            // The two functions convert a texture to PNG bytes for disk and decode bytes back into
            // a texture.
            var cache = NewLocalCache().CreateSmartCacheMultiBinary<Texture2D>("texture_{0}.png", t => t.EncodeToPNG(), b => Texture2DExtensions.FromBytes("texture", b));
            // The destructor receives each object that leaves memory, and here it collects them.
            cache.SetObjectDestructor(destroyed.Add);
            var texture = new Texture2D(3, 2);
            cache.Save("logo", texture);
            cache.ClearMemoryCache();
            // Clearing memory passed the saved texture to the destructor exactly once.
            Assert.Equal(new[] { texture }, destroyed);

            // Reading from disk decodes the PNG back to its 3 by 2 size.
            Assert.True(cache.TryLoadFromDisk("logo", out var loaded));
            Assert.Equal((3, 2), (loaded.width, loaded.height));

            // Byte arrays need no conversion, so both functions return their input unchanged.
            var single = NewLocalCache().CreateSmartCacheSingleBinary<byte[]>("blob.bin", b => b, b => b);
            single.Save(new byte[] { 7 });
            Assert.True(NewLocalCache().CreateSmartCacheSingleBinary<byte[]>("blob.bin", b => b, b => b).TryLoadFromDisk(out var blob));
            Assert.Equal(new byte[] { 7 }, blob);
        }
    }
}
