/*
 * Marks how a single-item smart cache's in-memory value was obtained.
 */
namespace IxvoNo.LocalCache
{
    public enum CacheType
    {
        None,
        Fresh,
		FallbackFromDisk,
	}
}
