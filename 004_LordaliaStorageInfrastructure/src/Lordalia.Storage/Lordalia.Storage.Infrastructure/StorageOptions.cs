/*
 * Holds the storage settings bound from configuration: a retention span and, for each category, a
 * blob container and file-system location.
 */
using Lordalia.Storage.Domain;
using System;
using System.Collections.Generic;


namespace Lordalia.Storage.Infrastructure;


public sealed class StorageCategoryOptions
{
    public string   BlobContainer        { get; set; } = string.Empty;
    public string   FileSystemBasePath   { get; set; } = string.Empty;
    public string   FileSystemSubFolder  { get; set; } = string.Empty;
    public bool     HasRetention         { get; set; }
}

public sealed class StorageOptions
{
    public TimeSpan ReportRetention { get; set; } = TimeSpan.FromHours(1);
    /// <summary>
    /// Both services index this dictionary directly, so every category they are asked about needs
    /// an entry here.
    /// </summary>
    public Dictionary<StorageCategory, StorageCategoryOptions> Categories { get; set; } = new();
}
