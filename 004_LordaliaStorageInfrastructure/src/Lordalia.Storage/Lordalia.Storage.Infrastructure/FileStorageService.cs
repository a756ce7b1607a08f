/*
 * Routes each storage call either to the blob backend or to the file system. The choice is made
 * per call by useBlob, which needs both an injected blob service and a hosted environment. Every
 * public method forwards its arguments unchanged to the chosen backend and returns that backend's
 * task.
 */
using Infrastructure.Common.Utilities;
using Lordalia.Storage.Application.Contracts;
using Lordalia.Storage.Domain;


namespace Lordalia.Storage.Infrastructure;

public sealed class FileStorageService : IFileStorageService
{
    private readonly FileSystemStorageService _fileSystem;
    private readonly AzureBlobStorageService?  _blob;

    public FileStorageService(FileSystemStorageService pFileSystem, AzureBlobStorageService? pBlob = null)
    { _fileSystem = pFileSystem; _blob = pBlob; }

    /// <summary>
    /// Methods.IsHosted() is re-evaluated on every call rather than once at construction.
    /// </summary>
    private bool useBlob() => _blob is not null && Methods.IsHosted();

    /// <summary>
    /// The null-forgiving operator relies on useBlob having already checked that _blob is not null.
    /// </summary>
    public Task SaveAsync(StorageLocation pLocation, Stream pContent, CancellationToken pCancellationToken = default) 
        => useBlob() ? _blob!.SaveAsync(pLocation, pContent, pCancellationToken) : _fileSystem.SaveAsync(pLocation, pContent, pCancellationToken);


    public Task<Stream> OpenWriteAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
        => useBlob() ? _blob!.OpenWriteAsync(pLocation, pCancellationToken) : _fileSystem.OpenWriteAsync(pLocation, pCancellationToken);

    public Task<Stream?> OpenReadAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
        => useBlob() ? _blob!.OpenReadAsync(pLocation, pCancellationToken) : _fileSystem.OpenReadAsync(pLocation, pCancellationToken);

    public Task<bool> ExistsAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
        => useBlob() ? _blob!.ExistsAsync(pLocation, pCancellationToken) : _fileSystem.ExistsAsync(pLocation, pCancellationToken);

    public Task DeleteAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
        => useBlob() ? _blob!.DeleteAsync(pLocation, pCancellationToken) : _fileSystem.DeleteAsync(pLocation, pCancellationToken);

    /// <summary>
    /// Retention cleanup follows the same routing as writes, so it purges whichever backend the
    /// files were saved to.
    /// </summary>
    public Task DeleteExpiredAsync(StorageCategory pCategory, TimeSpan pOlderThan, CancellationToken pCancellationToken = default)
        => useBlob() ? _blob!.DeleteExpiredAsync(pCategory, pOlderThan, pCancellationToken) : _fileSystem.DeleteExpiredAsync(pCategory, pOlderThan, pCancellationToken);
}
