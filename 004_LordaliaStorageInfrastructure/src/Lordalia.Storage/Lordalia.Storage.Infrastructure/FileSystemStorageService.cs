/*
 * Stores files on local disk under {FileSystemBasePath}/{FileSystemSubFolder}/{VenueID}/{Key}.
 * Every per-location operation resolves its path through buildPath, which rejects keys that escape
 * the venue folder. The work is synchronous and returned as completed tasks, except the copy in
 * SaveAsync.
 */
using Lordalia.Storage.Application.Contracts;
using Lordalia.Storage.Domain;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;


namespace Lordalia.Storage.Infrastructure;


public sealed class FileSystemStorageService : IFileStorageService
{
    private readonly StorageOptions _options;

    public FileSystemStorageService(StorageOptions pOptions)
    { _options = pOptions; }

    /// <summary>
    /// For example, base "C:\Data", subfolder "ReportCache", venue 42 and key "a\b.pdf" give
    /// "C:\Data\ReportCache\42\a\b.pdf". Key "..\43\x.pdf" resolves under "...\43\", fails the
    /// prefix check and throws; a rooted key replaces the folder in Path.Combine and is rejected
    /// the same way.
    /// </summary>
    private string buildPath(StorageLocation pLocation)
    {
        StorageCategoryOptions lCategory  = _options.Categories[pLocation.Category];
        // GetFullPath normalises both paths, so the prefix check compares resolved paths; a
        // relative base path resolves against the current directory.
        string                 lFolder    = Path.GetFullPath(Path.Combine(lCategory.FileSystemBasePath,
                                                                          lCategory.FileSystemSubFolder,
                                                                          pLocation.VenueID.ToString()));
        string                 lCombined  = Path.GetFullPath(Path.Combine(lFolder, pLocation.Key));
        // Appending the separator stops a sibling folder such as "420" from matching venue "42".
        if(lCombined.StartsWith(lFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) == false)
        { throw new ArgumentException("Key resolves outside the storage scope", nameof(pLocation)); }
        
        return lCombined;
    }

    public async Task SaveAsync(StorageLocation pLocation, Stream pContent, CancellationToken pCancellationToken = default)
    {
        string  lPath = buildPath(pLocation);
        // Creates any missing venue and key subdirectories before the file is opened.
        Directory.CreateDirectory(Path.GetDirectoryName(lPath)!);
        using FileStream lFile = new FileStream(lPath, FileMode.Create, FileAccess.Write, FileShare.None);
        // Copies from the stream's current position, not necessarily from its start.
        await pContent.CopyToAsync(lFile, pCancellationToken);
    }

    public Task<Stream> OpenWriteAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
    {
        string lPath = buildPath(pLocation);
        Directory.CreateDirectory(Path.GetDirectoryName(lPath)!);
        // The caller owns the returned stream and must dispose it to release the exclusive lock.
        return Task.FromResult<Stream>(new FileStream(lPath, FileMode.Create, FileAccess.Write, FileShare.None, 
                                                      bufferSize: 81920, options: FileOptions.SequentialScan));
    }

    public Task<Stream?> OpenReadAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
    {
        string lPath = buildPath(pLocation);
        // A missing file returns null, matching the blob backend; FileShare.Read still allows
        // concurrent readers.
        if(File.Exists(lPath) == false) { return Task.FromResult<Stream?>(null); }
        return Task.FromResult<Stream?>(new FileStream(lPath, FileMode.Open, FileAccess.Read, FileShare.Read));
    }

    public Task<bool> ExistsAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default) 
        => Task.FromResult(File.Exists(buildPath(pLocation)));

    public Task DeleteAsync(StorageLocation pLocation, CancellationToken pCancellationToken = default)
    {
        string lPath = buildPath(pLocation);
        // A missing file is not an error, so deletes can be repeated.
        if(File.Exists(lPath)) { File.Delete(lPath); }
        return Task.CompletedTask;
    }

    public Task DeleteExpiredAsync(StorageCategory pCategory, TimeSpan pOlderThan, CancellationToken pCancellationToken = default)
    {
        StorageCategoryOptions lCategory = _options.Categories[pCategory];
        // Omits the venue ID, so the scan covers every venue in the category.
        string lFolder = Path.Combine(lCategory.FileSystemBasePath, lCategory.FileSystemSubFolder);
        if(Directory.Exists(lFolder) == false) { return Task.CompletedTask; }

        // Both sides of the comparison are UTC, because the file times come from
        // GetLastWriteTimeUtc.
        DateTime lCutoff = DateTime.UtcNow.Subtract(pOlderThan);
        foreach(string lFile in Directory.EnumerateFiles(lFolder, "*", SearchOption.AllDirectories))
        {
            // Only files are deleted; emptied venue directories remain.
            if(File.GetLastWriteTimeUtc(lFile) < lCutoff) { File.Delete(lFile); }
        }
        return Task.CompletedTask;
    }
}
