using Lordalia.Storage.Domain;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;


namespace Lordalia.Storage.Application.Contracts;


// The store that keeps a venue's files (cached reports, attachments) by category, venue and key:
// FileSystemStorageService (a local run), AzureBlobStorageService (hosted), FileStorageService picks one of them.
public interface IFileStorageService
{
    Task SaveAsync(StorageLocation pLocation, Stream pContent, CancellationToken pCancellationToken = default);

    Task<Stream> OpenWriteAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default);

    // null when nothing is stored under pLocation
    Task<Stream?> OpenReadAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default);

    Task<bool> ExistsAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default);

    Task DeleteAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default);

    // removes every file of pCategory last written longer ago than pOlderThan
    Task DeleteExpiredAsync(StorageCategory pCategory, TimeSpan pOlderThan, CancellationToken pCancellationToken = default);
}
