/*
 * Declares an asynchronous contract for storing and reading the last opened file path and saved
 * credentials, returned as Credentials objects or as tuples of their parts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalviTix.Models;

namespace JalviTix.Services
{
    public interface ISettingsService
    {
        Task<string> GetLastOpenedFilePathAsync();
        Task SaveLastOpenedFilePathAsync(string filePath);
    
        Task<Credentials> GetSavedCredentialsAsync();           
        Task<int> SaveCredentialsAsync(Credentials credentials);       
        Task<List<Credentials>> GetSavedCredentialsListAsync();        
        Task DeleteCredentialsAsync(int id);                   
        Task<(string Tenant, string ClientId, string Secret)> GetCredentialsByIdAsync(int credentialId);        
        /// <summary>
        /// Unlike the lookup by id above, this tuple carries no Secret.
        /// </summary>
        Task<(string Tenant, string ClientId)> GetCredentialsByTenantAndClientIdAsync(string tenantId, string clientId);

    }
}
