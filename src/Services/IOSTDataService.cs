/*
 * Declares asynchronous lookups that take an OST file path and return that file's folders as
 * Aspose FolderInfo objects, with one method for each kind of item: mail, contacts, calendar,
 * tasks and notes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Aspose.Email.Storage.Pst;

namespace JalviTix.Services
{
    public interface IOSTDataService
    {
        Task<IEnumerable<FolderInfo>> GetEmailFoldersAsync(string ostFilePath);
        Task<IEnumerable<FolderInfo>> GetContactFoldersAsync(string ostFilePath);
        Task<IEnumerable<FolderInfo>> GetCalendarFoldersAsync(string ostFilePath);
        Task<IEnumerable<FolderInfo>> GetTaskFoldersAsync(string ostFilePath);
        Task<IEnumerable<FolderInfo>> GetNoteFoldersAsync(string ostFilePath);
    }
}
