/*
 * Calls the resource files API over the injected HttpClient to upload, delete and read metadata
 * for files attached to a resource. Each URL is built from the resource id and, where needed, the
 * file id. The three methods handle failure differently. An upload failure is written to the
 * console and rethrown. A removal failure is logged and reported as false. Any exception while
 * listing files discards the partial result and yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using AutoInterfaceAttributes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Pelravel.Web.Morema.Shared.Models;

namespace Pelravel.Web.Morema.Client.Services;

// AutoInterface - check obj/** for generated code
[AutoInterface]
public class FileService(
    HttpClient httpClient,
    ILogger<FileService> logger)
    : IFileService
{
    public async Task<Guid> UploadFile(Guid resourceId, Stream fileStream, string fileName)
    {
        try
        {
            // The stream goes into a multipart form under the field name "file", together with the
            // given file name.
            var content = new MultipartFormDataContent
            {
                { new StreamContent(fileStream), "file", fileName }
            };

            var response = await httpClient.PostAsync($"/api/resources/{resourceId}/files", content);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException("Error occured during file upload");
            // The body is read as a JSON string and parsed as the new file's Guid; a string that
            // is not a Guid throws FormatException, which the catch logs and rethrows.
            return Guid.Parse((await response.Content.ReadFromJsonAsync<string>())!);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            throw;
        }
    }

    public async Task<bool> RemoveFile(Guid resourceId, Guid fileId)
    {
        try
        {
            var response = await httpClient.DeleteAsync($"/api/resources/{resourceId}/files/{fileId}");

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException("Error occured during file removal");

            // The catch below turns both the status-code exception and transport errors into
            // false.
            return true;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error occured during file deletion. Message: {Msg}", e.Message);
            return false;
        }

    }

    public async Task<List<FileResource>?> GetFiles(Guid resourceId, List<Guid> fileIds)
    {
        var files = new List<FileResource>();
        try
        {
            // Files are requested one after another. A response without a success status is left
            // out silently, so the result can be shorter than fileIds. An empty fileIds gives an
            // empty list.
            foreach (var fileId in fileIds)
            {
                var response = await httpClient.GetAsync($"/api/resources/{resourceId}/files/{fileId}");
                if (response.IsSuccessStatusCode)
                {
                    // The name comes from Content-Disposition with surrounding quotes trimmed, so
                    // "report.pdf" in quotes becomes report.pdf. Without the header the name is
                    // UnknownName_ followed by the file id, and the size is 0 when Content-Length
                    // is missing.
                    ContentDispositionHeaderValue? contentDisposition = response.Content.Headers.ContentDisposition;
                    (string name, long size) fileInfo = (contentDisposition?.FileName?.Trim('"') ??
                                                         $"UnknownName_{fileId}",
                        response.Content.Headers.ContentLength ?? 0);
                    var fileResource = new FileResource
                    {
                        FileName = fileInfo.name,
                        FileSize = fileInfo.size,
                        FileResourceId = fileId
                    };
                    files.Add(fileResource);
                }
            }

            return files;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error occured during file request. Message: {Msg}", e.Message);
            return null;
        }
    }
}
