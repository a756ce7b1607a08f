/*
 * Registers the storage services from configuration. Options come from the "Storage" section, and
 * defaults are filled in for the Reports and Attachments categories before the options are
 * registered as a singleton. The blob client and AzureBlobStorageService are registered only when
 * Methods.IsHosted() is true. The file-system service and FileStorageService, as
 * IFileStorageService, are registered in every case.
 */
using Azure.Storage.Blobs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Lordalia.Storage.Application.Contracts;
using Lordalia.Storage.Domain;
using System;
using Infrastructure.Common.Utilities;
using BelraBex;


namespace Lordalia.Storage.Infrastructure;


public static class DependencyInjection
{
    public static IServiceCollection AddStorage(this IServiceCollection pServices,
                                                IConfiguration          pConfig)
    {
        // A missing "Storage" section yields empty options, which the defaults below then
        // populate.
        StorageOptions lOptions = pConfig.GetSection("Storage").Get<StorageOptions>() ?? new StorageOptions();
        if(lOptions.Categories.ContainsKey(StorageCategory.Reports) == false)
        {
            // This default is used only when configuration lacks a Reports entry; a configured
            // entry keeps its own container and folder values.
            lOptions.Categories[StorageCategory.Reports] = new StorageCategoryOptions { BlobContainer        = "reportsblob", 
                                                                                         FileSystemSubFolder  = "ReportCache",
                                                                                         HasRetention         = true };
        }

        // Runs after the default insertion, so the Reports key always exists here, and it
        // overrides any configured base path for Reports.
        lOptions.Categories[StorageCategory.Reports].FileSystemBasePath       = BelraBex.Utils.DefaultReportsPath();

        if(lOptions.Categories.ContainsKey(StorageCategory.Attachments) == false)
        {
            lOptions.Categories[StorageCategory.Attachments] = new StorageCategoryOptions { BlobContainer        = "attachmentsblob", 
                                                                                            FileSystemSubFolder  = "Attachments",
                                                                                            HasRetention         = false };
        }

        pServices.AddSingleton(lOptions);

        // When not hosted, AzureBlobStorageService is left unregistered, and FileStorageService
        // relies on its null default for that parameter.
        if(Methods.IsHosted())
        {
            // A missing connection string fails at registration time rather than on the first
            // storage call.
            string lConnection  = pConfig.GetConnectionString("LordaliaBlobStorage")
                                  ?? throw new InvalidOperationException("Connection string 'LordaliaBlobStorage' is required when hosted.");

            // One BlobServiceClient is shared by every scoped AzureBlobStorageService.
            pServices.AddSingleton(new BlobServiceClient(lConnection));
            pServices.AddScoped<AzureBlobStorageService>();
        }
        
                
        pServices.AddScoped<FileSystemStorageService>();
        pServices.AddScoped<IFileStorageService, FileStorageService>();

        return pServices;
    }
}
