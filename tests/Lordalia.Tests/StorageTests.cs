/*
 * Builds the storage services with AddStorage from in-memory configuration and checks the
 * file-system backend and the key rules. The first test takes one file through its life cycle:
 * absent, saved, found on disk, read back byte for byte, deleted. The second test shows that
 * StorageLocation validates in its constructor, so a bad key or venue fails before any storage
 * call.
 */
using Lordalia.Storage.Application.Contracts;
using Lordalia.Storage.Domain;
using Lordalia.Storage.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lordalia.Tests;

// 004 storage as 018 registers it (AddStorage): a venue's file stored on the file system and read back.
public class StorageTests
{
    [Fact]
    public async Task AFileIsStoredAndReadBackThroughTheFileSystem()
    {
        string dir = Path.Combine(Path.GetTempPath(), "lordalia-storage-" + Guid.NewGuid().ToString("N"));
        // The configuration keys name the Attachments category, so the file lands under
        // dir/Attachments.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Storage:Categories:Attachments:FileSystemBasePath"] = dir,
            ["Storage:Categories:Attachments:FileSystemSubFolder"] = "Attachments",
        }).Build();
        using var provider = new ServiceCollection().AddStorage(config).BuildServiceProvider();
        using var scope = provider.CreateScope();
        var store = scope.ServiceProvider.GetRequiredService<IFileStorageService>();
        var location = new StorageLocation(StorageCategory.Attachments, 7, "invoice-12.pdf");

        // Before any save, reading a missing location returns null rather than throwing.
        Assert.Null(await store.OpenReadAsync(location));
        await store.SaveAsync(location, new MemoryStream(new byte[] { 1, 2, 3 }));

        // The expected path shows the layout base/subfolder/venue id/key: here
        // dir/Attachments/7/invoice-12.pdf.
        Assert.True(File.Exists(Path.Combine(dir, "Attachments", "7", "invoice-12.pdf")));
        using (var read = await store.OpenReadAsync(location))
        {
            var copy = new MemoryStream();
            await read.CopyToAsync(copy);
            Assert.Equal(new byte[] { 1, 2, 3 }, copy.ToArray());
        }
        await store.DeleteAsync(location);
        Assert.False(await store.ExistsAsync(location));
    }

    [Fact]
    public void AKeyCannotLeaveItsVenuesFolder()
    {
        // A key that climbs out with ../ is rejected, as is venue id 0.
        Assert.Throws<ArgumentException>(() => new StorageLocation(StorageCategory.Attachments, 7, "../other/x.pdf"));
        Assert.Throws<ArgumentException>(() => new StorageLocation(StorageCategory.Attachments, 0, "x.pdf"));
    }
}
