// Stand-in for LiteDB.Async (not served): LiteStorageAsync.
using System.IO;
using System.Threading.Tasks;

namespace LiteDB.Async
{
	public class LiteStorageAsync<TFileId>
	{
		private readonly ILiteStorage<TFileId> m_storage;

		public LiteStorageAsync(ILiteStorage<TFileId> storage) => m_storage = storage;

		public async Task<bool> ExistsAsync(TFileId id) => m_storage.Exists(id);
		public async Task<LiteFileInfo<TFileId>> DownloadAsync(TFileId id, Stream stream) => m_storage.Download(id, stream);
	}
}
