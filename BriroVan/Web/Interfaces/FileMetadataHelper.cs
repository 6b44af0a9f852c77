/*
 * Turns a document request URL into metadata, checks it, stores it as JSON beside the document's
 * local path or as a randomly named .new file in a storage folder, and reads it back.
 * ParseMetadata fills FileMetadata from URL path segments and builds Filepath, ValidateRequest
 * checks the result, SaveMetadata writes Filepath plus .json, and LoadMetadata reads such a file.
 * Every file access here goes through one static lock, which orders reads and writes only within
 * this process.
 */
using System;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using BriroVan.Models;

namespace BriroVan.Web.Interfaces
{
    public class FileMetadata
    {
        public string Url;
        public string Host;
        public int AssessmentId;
        public int ProjectId;
        public int ObjectTypeId;
        public int WorkpaperId;
        public string SsoToken;
        public string LinkGuid;
        public string DocumentName;
        public string Filepath;
        public DateTime Downloaded;
        public long FileSize;
        public DateTime Uploaded;
        public FileEventStatus Status;
        public bool CheckInRequested;
        public string CheckInComment;
        public bool ClearCheckOutRequested;
    }

    public class FileMetadataHelper : FileMetadata
    {
        private const string appName = "BriroVan.Integration.Agent";

        private static readonly object fileLock = new object();

        // ".json"-file containing the event meta-data
        public const string jsonext = ".json";

        // ".new"-file to trigger the TMI.Agent when a new metadata-file is saved
        public const string newext = ".new";

        public static bool ValidateRequest(FileMetadata metadata)
        {
            // Rejects null input, an empty Host or SsoToken, a zero ObjectTypeId or WorkpaperId,
            // and AssessmentId and ProjectId both negative while WorkpaperId is positive; a failed
            // TryParse in ParseMetadata leaves 0 and so fails here.
            if (metadata == null || string.IsNullOrEmpty(metadata.Host) ||
                (metadata.AssessmentId < 0 && metadata.ProjectId < 0 && metadata.WorkpaperId > 0) ||
                metadata.ObjectTypeId == 0 || metadata.WorkpaperId == 0 || string.IsNullOrEmpty(metadata.SsoToken))
                return false;
            return true;
        }

        public static FileMetadata ParseMetadata(string requestUrl, string tempfolder)
        {
            var metadata = new FileMetadata();

            // Encode filename
            metadata.Url = requestUrl;
            var fileName = Path.GetFileName(requestUrl);
            var encodedFilename = HttpUtility.UrlEncode(fileName);
            // UrlEncode writes spaces as '+'; switching to %20 gives path-style encoding, so "My
            // Doc.docx" becomes "My%20Doc.docx".
            encodedFilename = encodedFilename.Replace("+", "%20");
            // Replaces every occurrence of the file name in the URL, not only the last segment.
            metadata.Url = metadata.Url.Replace(fileName, encodedFilename);

            // Parse URI
            var uri = new Uri(requestUrl);
            // The Uri constructor above throws on a malformed URL, and too few segments throws
            // IndexOutOfRangeException here; segments keep their trailing '/', hence the Replace
            // calls below.
            metadata.Host = new UriBuilder(uri.Scheme, uri.Host, uri.Port, uri.Segments[(int)WebDavOffsets.Host]).ToString();
            // TryParse leaves 0 on non-numeric text instead of throwing.
            Int32.TryParse(uri.Segments[(int)WebDavOffsets.AssessmentId].Replace("/", ""), out metadata.AssessmentId);
            Int32.TryParse(uri.Segments[(int)WebDavOffsets.ProjectId].Replace("/", ""), out metadata.ProjectId);
            Int32.TryParse(uri.Segments[(int)WebDavOffsets.ObjectTypeId].Replace("/", ""), out metadata.ObjectTypeId);
            Int32.TryParse(uri.Segments[(int)WebDavOffsets.WorkpaperId].Replace("/", ""), out metadata.WorkpaperId);
            metadata.SsoToken = uri.Segments[(int)WebDavOffsets.SSOToken].Replace("/", "");
            metadata.LinkGuid = uri.Segments[(int)WebDavOffsets.LinkGuidToSelect].Replace("/", "");
            metadata.DocumentName = fileName;

            // Set filename path with temp folder
            var pathName = string.Join("_", uri.Host.Split(Path.GetInvalidPathChars(),
                StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');

            // Example: temp folder C:\Temp, host example.com, ids 5, 7, 3 and 42 and file a.docx
            // give C:\Temp\example.com\5-7-3-42\a.docx; runs of characters invalid in paths become
            // one '_' and trailing dots are dropped.
            metadata.Filepath = Path.Combine(tempfolder, pathName,
                string.Format("{0}-{1}-{2}-{3}", metadata.AssessmentId, metadata.ProjectId,
                    metadata.ObjectTypeId, metadata.WorkpaperId), metadata.DocumentName);
            return metadata;
        }

        public static void SaveMetadata(FileMetadata metadata, bool deleteIfExists = false)
        {
            lock (fileLock)
            {
                // Creates the folder first so the write cannot fail on a missing directory.
                var directory = Path.GetDirectoryName(metadata.Filepath);
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                // Optionally delete the json file
                if (deleteIfExists && File.Exists(metadata.Filepath + FileMetadataHelper.jsonext))
                    File.Delete(metadata.Filepath + FileMetadataHelper.jsonext);

                // Save or overwrite json file with metadata
                var jsonOutput = JsonConvert.SerializeObject(metadata, Formatting.Indented);
                // Writes to Filepath with .json appended, such as a.docx.json, overwriting any
                // existing file.
                File.WriteAllText(metadata.Filepath + FileMetadataHelper.jsonext, jsonOutput);
            }
        }

        public static void SaveMetadataTriggerFile(string storagePath, FileMetadata metadata)
        {
            lock (fileLock)
            {
                if (!Directory.Exists(storagePath))
                    Directory.CreateDirectory(storagePath);

                // Save or overwrite json file with metadata
                var jsonOutput = JsonConvert.SerializeObject(metadata, Formatting.Indented);
                // A random file name lets several trigger files wait in the folder without
                // overwriting each other.
                File.WriteAllText(Path.Combine(storagePath, Path.GetRandomFileName() + FileMetadataHelper.newext),
                    jsonOutput);
            }
        }

        public static FileMetadata LoadMetadata(string filepath)
        {
            // Up to four attempts with no pause; only IOException is retried, which includes a
            // missing file, while bad JSON throws at once.
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    string json = null;
                    lock (fileLock)
                    {
                        json = File.ReadAllText(filepath);
                    }
                    return JsonConvert.DeserializeObject<FileMetadata>(json);
                }
                catch (IOException)
                {
                }
            }
            // Reached after four IOExceptions; the message is the file path.
            throw new IOException(filepath);
        }
    }
}
