/*
 * Checks the data layer against a test server: signing in, creating documents, saving and reading
 * back revisions, deleting documents, tracking document availability, and fetching images and
 * files. Several results are checked again after Quit, or after the server is disposed, to show
 * that they are answered from the local cache. Each test must call SignIn first. SignIn starts the
 * environment, wires data to the connector, the local cache and the fake products provider, logs
 * in, and records clientId, which CreateDocument and the document calls use. Create and
 * SaveRevision are followed by a wait until connector.HasDeferredData turns false, and only then
 * is server state checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces.Legacy;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
    public class DocumentsImagesFilesTests : ServerTestBase
    {
        /// <summary>The products bank's answer, which the legacy part gives the program.</summary>
        private class ProductsInCache : IProductsProvider
        {
            /// <summary>
            /// Product ids that the fake provider reports as present. Tests add to this set to
            /// change the availability that the data layer computes.
            /// </summary>
            public readonly HashSet<Guid> cached = new HashSet<Guid>();
            /// <summary>
            /// True only when every requested id is in cached. An empty request set is a subset of
            /// any set, so it gives true.
            /// </summary>
            public bool AvailableInCache(HashSet<Guid> productIds) => productIds.IsSubsetOf(cached);
        }

        /// <summary>
        /// xUnit builds a new test class instance for each test, so each test starts with an empty
        /// cached set.
        /// </summary>
        private readonly ProductsInCache productsProvider = new ProductsInCache();
        /// <summary>
        /// Set by SignIn and left as Guid.Empty until then. Documents are created and saved under
        /// this client.
        /// </summary>
        private Guid clientId;

        private void SignIn(bool startServer = true)
        {
            // Passing startServer false is used when the server is already running, as in the
            // second sign-in after Quit, or when no server is wanted.
            Start(startServer: startServer);
            data.Init(connector, localCache, productsProvider);
            // The login below is only tried after the connection has reached DatabaseSelected.
            Assert.True(Reach(ConnectionState.DatabaseSelected));
            // This Settle overload returns the promise's error, so null means the login succeeded.
            Assert.Null(Settle(profile.Authentication.Login(AdminEMail, AdminPassword, false)));
            // The out overload returns the promise's value and hands back the error separately,
            // which is discarded here.
            clientId = Settle(profile.UserDocuments.GetClientIdForNewDocuments(), out _);
        }

        private Guid CreateDocument()
        {
            var documentId = Guid.NewGuid();
            Assert.Null(Settle(data.Documents.Create(clientId, documentId)));
            // Create only starts the submission. Waiting until the connector holds no deferred
            // data, with a limit of 10, ensures the document exists on the server before its id is
            // returned.
            Assert.True(FrameLoop.RunUntil(() => !connector.HasDeferredData.Value, 10));
            return documentId;
        }

        /// <summary>
        /// Builds one fixed revision whose field values are compared field by field after reading
        /// it back. The single product points at productId, and its print option string embeds
        /// textureId, which ties the revision to that image id.
        /// </summary>
        private static DocumentRevisionInfo Revision(Guid productId, Guid textureId) => new DocumentRevisionInfo(Guid.NewGuid(), Guid.NewGuid(), new RevisionData
        {
            name = "Kitchen", description = "with an island", dimensions = new Vector3(6, 3, 4), floorEnabled = true, skyboxBrightness = 1.5f,
            saveTimeStampUTC = 1767225600, floorArtboardInfo = "", floorMaterial = "oak",
            products = new[]
            {
                new ProductData
                {
                    // These position, rotation and group values are matched exactly when the
                    // product is read back.
                    id = Guid.NewGuid(), baseProductId = productId, position = new Vector3(1, 0, 2), rotation = 90, groupId = 3,
                    options = new KeyValuePairs { values = new List<KeyValuePairs.Pair> { new KeyValuePairs.Pair("color", "red"), new KeyValuePairs.Pair("print", $"ArtboardDetailsMulti|Front|0|1|{textureId}|0|0|0|1|1|2") } }
                }
            }
        }, true);

        [Fact]
        public void NewDocumentsAreSentOnceSignedInAndListed()
        {
            SignIn();
            // The client id chosen for new documents is the first client of the only team on the
            // server.
            Assert.Equal(server.State.teams.Values.Single().clientIds[0], clientId);
            var documentId = CreateDocument();
            Assert.Equal(clientId, server.State.documents[documentId].clientId);

            // The new document must show up in the user's own list, the team-scoped list and the
            // team list, and in the profile cache.
            Assert.Contains(Settle(profile.UserDocuments.GetAllMine(), out _), d => d.id == documentId);
            Assert.Contains(Settle(data.Documents.GetTeamScoped(), out _), d => d.id == documentId);
            Assert.Contains(Settle(profile.UserDocuments.GetAllTeam(), out _), d => d.id == documentId);
            Assert.True(profile.UserDocuments.TryGetCached(documentId, out _));
        }

        [Fact]
        public void RevisionsAreSavedReadBackAndAnsweredFromTheCache()
        {
            SignIn();
            var documentId = CreateDocument();
            var productId = Guid.NewGuid();
            var textureId = Guid.NewGuid();
            var revision = Revision(productId, textureId);
            Assert.Null(Settle(data.Documents.SaveRevision(clientId, documentId, revision)));
            Assert.True(FrameLoop.RunUntil(() => !connector.HasDeferredData.Value, 10));
            // After a save, the revision is held in the data cache, and its products and images
            // count as available.
            Assert.True(data.Documents.TryGetCached(revision.id, out DocumentRevisionInfo _));
            Assert.True(data.Documents.RevisionAvailableInCache(revision.id));

            // Setting localCache to null before signing in again means the second session does not
            // reuse the first session's cache object.
            Quit();
            localCache = null;
            SignIn(startServer: false);
            var document = Settle(data.Documents.Get(documentId, true), out _);
            Assert.Equal(new[] { (Guid)revision.id }, document.revisions.Select(id => (Guid)id));
            // The document's shortId matches the saved revision's name, "Kitchen".
            Assert.Equal("Kitchen", document.shortId);
            var read = Settle(data.Documents.GetRevisionByDocumentId(documentId), out var error).data;
            Assert.Null(error);
            Assert.Equal((revision.data.name, revision.data.description, revision.data.dimensions, revision.data.floorEnabled, revision.data.floorMaterial, revision.data.saveTimeStampUTC),
                         (read.name, read.description, read.dimensions, read.floorEnabled, read.floorMaterial, read.saveTimeStampUTC));
            // skyboxBrightness is a float, so it is compared to 3 decimal places rather than
            // exactly.
            Assert.Equal(1.5f, read.skyboxBrightness, 3);
            var product = Assert.Single(read.products);
            Assert.Equal(((Guid)revision.data.products[0].id, productId, new Vector3(1, 0, 2), 90f, 3), ((Guid)product.id, (Guid)product.baseProductId, product.position, product.rotation, product.groupId));
            // The read-back options are sorted by key before comparing. The saved list is already
            // in key order, since "color" sorts before "print".
            Assert.Equal(revision.data.products[0].options.values.Select(p => (p.key, p.value)), product.options.values.OrderBy(p => p.key).Select(p => (p.key, p.value)));

            // The server is disposed and the environment restarts without one, so GetRevision can
            // only succeed from what was cached on disk.
            Quit();
            server.Dispose();
            Start(startServer: false);
            var offline = Settle(data.Documents.GetRevision(revision.id), out error);
            Assert.Null(error);
            Assert.Equal("Kitchen", offline.data.name);
        }

        [Fact]
        public void DeletedDocumentsLeaveTheLists()
        {
            SignIn();
            var documentId = CreateDocument();
            var deleted = new List<GuidSerializable>();
            // Every id passed to OnDeleted is collected, so the next assertions can check what the
            // event reported.
            data.Documents.OnDeleted += deleted.Add;

            Assert.Null(Settle(data.Documents.Delete(clientId, documentId)));
            // The event fires once, with the deleted document's id.
            Assert.Equal(new GuidSerializable[] { documentId }, deleted);
            Assert.DoesNotContain(Settle(profile.UserDocuments.GetAllMine(), out _), d => d.id == documentId);
            Assert.DoesNotContain(Settle(data.Clients.Get(clientId, true), out _).documents, d => d.id == documentId);
            // Deleting an id the server does not know fails with NotFoundException instead of
            // succeeding silently.
            Assert.IsType<NotFoundException>(Settle(data.Documents.Delete(clientId, Guid.NewGuid())));
        }

        [Fact]
        public void AvailabilityFollowsTheServerAndTheCaches()
        {
            SignIn();
            // An id the client has never seen is reported as NeedToDownload.
            Assert.Equal(DocumentAvailability.NeedToDownload, data.Documents.GetAvailability(Guid.NewGuid()).Value);

            var documentId = Guid.NewGuid();
            // Create is not settled here, so the availability read right after it is still
            // Submitting. The same availability object later changes to Ready once the deferred
            // data is sent.
            data.Documents.Create(clientId, documentId);
            var availability = data.Documents.GetAvailability(documentId);
            Assert.Equal(DocumentAvailability.Submitting, availability.Value);
            Assert.True(FrameLoop.RunUntil(() => !connector.HasDeferredData.Value, 10));
            Assert.Equal(DocumentAvailability.Ready, availability.Value);

            var productId = Guid.NewGuid();
            var textureId = Guid.NewGuid();
            // The texture is posted first, so after the save only the product is missing from the
            // caches.
            data.Images.Post(Image.Create(textureId, "print.png", "", new Texture2D(2, 2).EncodeToPNG()));
            data.Documents.SaveRevision(clientId, documentId, Revision(productId, textureId));
            Assert.Equal(DocumentAvailability.Submitting, availability.Value);
            Assert.True(FrameLoop.RunUntil(() => !connector.HasDeferredData.Value, 10));
            // After the save, the document drops back to NeedToDownload because productId is not
            // yet in productsProvider.cached.
            Assert.Equal(DocumentAvailability.NeedToDownload, availability.Value);

            // Once the product is reported as cached, fetching the revision makes availability
            // Ready.
            productsProvider.cached.Add(productId);
            Settle(data.Documents.GetRevisionByDocumentId(documentId), out _);
            Assert.Equal(DocumentAvailability.Ready, availability.Value);
        }

        [Fact]
        public void ImagesAndFilesComeBackFromTheServerAndTheCache()
        {
            SignIn();
            var imageId = Guid.NewGuid();
            Assert.Null(Settle(data.Images.Post(Image.Create(imageId, "logo.png", "team logo", new Texture2D(5, 3).EncodeToPNG()))));
            // Waits until the posted image has reached the server's state.
            Assert.True(FrameLoop.RunUntil(() => server.State.images.ContainsKey(imageId), 10));
            var first = Settle(data.Images.Get(imageId), out _).Texture;
            // The texture decoded from the PNG keeps its 5 by 3 size.
            Assert.Equal((5, 3), (first.width, first.height));

            Assert.True(data.Images.AvailableInCache(new HashSet<Guid> { imageId }));
            // Removes the image's disk copy and changes the server's copy to a 7 by 7 image. The
            // next Get still returns width 5 because it is served from memory.
            System.IO.File.Delete(System.IO.Path.Combine(dataPath, "1.0.0", "CustomCache", $"texture_{imageId}.png"));
            server.State.images[imageId].body = new Texture2D(7, 7).EncodeToPNG();
            Assert.Equal(5, Settle(data.Images.Get(imageId), out _).Texture.width);
            data.ClearMemoryCache();
            // Only after ClearMemoryCache does Get fetch again and see the new 7 by 7 body.
            Assert.Equal(7, Settle(data.Images.Get(imageId), out _).Texture.width);
            // A set holding one unknown id makes GetImages report an error.
            Settle(data.Images.GetImages(new HashSet<Guid> { imageId, Guid.NewGuid() }), out var missingImage);
            Assert.NotNull(missingImage);

            server.State.files["bank/products.bin"] = new byte[] { 4, 5, 6 };
            Assert.Equal(new byte[] { 4, 5, 6 }, Settle(data.Files.Get("bank/products.bin"), out _).Body);
            // A path the server lacks fails with NotFoundException. After the server gains that
            // file, the next Get returns it, so a not-found answer does not stick.
            Settle(data.Files.Get("bank/missing.bin"), out var error);
            Assert.IsType<NotFoundException>(error);
            server.State.files["bank/missing.bin"] = new byte[] { 7 };
            Assert.Equal(new byte[] { 7 }, Settle(data.Files.Get("bank/missing.bin"), out _).Body);
            server.State.files["other/products.bin"] = new byte[] { 8 };
            Assert.Equal(new byte[] { 8 }, Settle(data.Files.Get("other/products.bin"), out _).Body);
            Quit();
            server.Dispose();
            Start(startServer: false);
            // With the server disposed, the earlier file body is still returned, so it was cached
            // locally.
            Assert.Equal(new byte[] { 4, 5, 6 }, Settle(data.Files.Get("bank/products.bin"), out _).Body);
        }
    }
}
