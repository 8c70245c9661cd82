/*
 * Holds fixed folder and file names plus tuning numbers for downloads, logging, document sizing,
 * input, mesh bending, image editing and UI layout. The class is marked Obsolete, so any use
 * raises a compiler warning. None of its members has state or logic; each one returns a literal
 * value.
 */
using System;
using IxvoNo.Common;
using UnityEngine;

namespace IxvoNo.Data {
    [Obsolete("don't use this anymore, old stupid feature")]
    public static class Defaults {

        /// <summary>
        /// Const members are copied into callers at compile time, so changing one requires the
        /// callers to be rebuilt. The static properties below are read at each access instead.
        /// </summary>
        public const string AssetBundlesServerFolder = "Standalone_OSX";
        public const string AssetBundleWithThumbnailsName = "thumbnails";
        public const string BundlePackMetaDataFileName = "BundlesPackMetaData.json";
        public const string AssetBundleNoneGroupName = "NoGroup";
        public const string LocalBundlexIndexFileName = "LocalBundlesIndex.json";

        public static string FolderName_Logs => "Logs";
        public static string FolderName_ProductBundles => "ProductBundles";

        public static float TimeoutBeforeShowingNoInternetConnectionMessage => 5;
        public static int LogFilesCountToKeep => 5;

        public static int WebDownloaderAttemptsCount => 5;
        public static float WebDownloaderTimeoutForRestart => 30;
        public static float WebDownloaderProgressUpdateInterval => 1f;
        
        public static string EmptyTextMarker => "<empty>";
        public static string UnchangedPasswordMask => "*******";

        /// <summary>
        /// The size bounds are uniform on every axis: documents range from 0.1 to 100, and
        /// resizeable products from 0.1 to 20.
        /// </summary>
        public static Vector3 DocumentMinSize => Vector3.one * 0.1f;
        public static Vector3 DocumentMaxSize => Vector3.one * 100f;
        public static Vector3 ResizeableProductMinSize => Vector3.one * 0.1f;
        public static Vector3 ResizeableProductMaxSize => Vector3.one * 20f;
        public static int EditableListElementsToShowInstantlyOnOpen => 12;
        public static float StackingMaxHeight => 10;
        public static float MouseScrollSensitivity => 0.2f;
        public static float MinDragOffset => 0.02f;
        public static float RotationRingSensivity => 0.3f;
        public static float LongTapTimeout => 0.7f;
        public static float MaxDoubleClickTime => 0.3f;
        public static float MaxDraggingDistanceOutFromScene => 2f;
        public static float WelcomeLogoSizeLogin => 420;
        public static float WelcomeLogoSizeSignUpSignIn => 420;
        public static float WelcomeLogoSizeSignUp => 320;

        public static Vector2 ImageEditorSpriteSizeMin => new Vector2(50, 50);
        public static Vector2 ImageEditorSpriteSizeMax => new Vector2(2000, 2000);
        public static float ImageEditorSpriteSizeInit => 350;
        /// <summary>
        /// Declared as ushort, so the value must fit between 0 and 65535.
        /// </summary>
        public static ushort MaxUserUploadedImageSize => 2048;
        public static ushort MaxFloorArtboardResolution => 1024;

        public static float DocumentAutosavePeriodInSeconds => 300f;

        /// <summary>
        /// The grid cell edge is 0.05 m, so a 1 m span covers 20 cells.
        /// </summary>
        public static float StackDetectGridCellSize => 0.05f; // in m
        public static int MaxStackDetectGridSize => 1;
        public static float MinFlatOffsetStackingLogicStartsFrom => 0.1f; //in m
        public static float MinProductScaleValue => 0.01f;
        /// <summary>
        /// Read as a bit mask, the value 1 has only bit 0 set.
        /// </summary>
        public static int ReflectonLayerMask => 1;
        public static float BendedMeshDegreesPerFlatPolygon => 5f;
        public static int BendedMeshMinFlatPolygons => 16;
        public static int BendedMeshTubeDetailLevel => 8;
        public static float ScreenshotTeamLogoOffsetFromCorner => 50f;

        /// <summary>
        /// 1280x1024 is a 5:4 aspect ratio.
        /// </summary>
        public static Vector2 CanvasReferenceResolution => new Vector2(1280,1024);

        public static float RoundButtonOffset => 20;
        public static float OptionsMenuOffset => 70;

        public static float LayoutGroupSpacing => 5f;
        public static float MainMenuButtonHorizontalSize => 60f;
        public static float LeftLayoutGroupWidth => 200;
        public static float RightLayoutGroupWidth => 350;
        public static float HorizontalInterGroupSpacing => 30;
        public static float VerticalInterGroupSpacing => 15;
        public static float ShowHideAnimationTime => 0.3f;

        public static float NotificationShowTime => 5f;

    }

}
