/*
 * Fetches one file by combined path and name as a FileWrapper promise.
 */
using IxvoNo.Common;
using IxvoNo.Common.Promises;

namespace IxvoNo.Interfaces {

	public interface IFiles {

		IPromise<FileWrapper> Get (string filePathAndName);

	}

}
