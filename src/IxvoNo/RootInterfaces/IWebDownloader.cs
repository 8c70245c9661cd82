/*
 * Downloads a URL as bytes or text through promises, with an optional progress callback for each
 * call. A shared progress value and change event report downloads overall.
 */
using IxvoNo.Common.Promises;
using System;

namespace IxvoNo.RootInterfaces
{
	public interface IWebDownloader
	{
		IPromise<byte[]> DownloadFileBinary(string fileURL, Action<float> progressCallback = null);
		IPromise<string> DownloadFileText(string fileURL, Action<float> progressCallback = null);

		event Action OnDownloadProgressChanged;
		float? CurrentDownloadProgress { get; }
	}
}
