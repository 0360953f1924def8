// Stand-in for Xamarin.Auth's Account and AccountStore: accounts are kept per service in a file
// of the device's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.Content;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username)
        {
            Username = username;
            Properties = new Dictionary<string, string>();
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; set; }
    }

    public abstract class AccountStore
    {
        public static AccountStore Create(Context context)
        {
            // Ignores the context and keeps every service's accounts as JSON text in accounts.json
            // under the data folder, whereas the Android store of Xamarin.Auth keeps them in a
            // password-protected key store file.
            return new FileAccountStore(Android.App.Application.DataFolder);
        }

        public abstract IEnumerable<Account> FindAccountsForService(string serviceId);

        public abstract void Save(Account account, string serviceId);

        public abstract void Delete(Account account, string serviceId);
    }

    class FileAccountStore : AccountStore
    {
        readonly string fileName;

        public FileAccountStore(string folder)
        {
            fileName = Path.Combine(folder, "accounts.json");
        }

        Dictionary<string, List<Account>> Load()
        {
            if (!File.Exists(fileName))
                return new Dictionary<string, List<Account>>();
            return JsonSerializer.Deserialize<Dictionary<string, List<Account>>>(File.ReadAllText(fileName));
        }

        void Store(Dictionary<string, List<Account>> services)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            File.WriteAllText(fileName, JsonSerializer.Serialize(services));
        }

        public override IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            List<Account> accounts;
            return Load().TryGetValue(serviceId, out accounts) ? accounts : new List<Account>();
        }

        public override void Save(Account account, string serviceId)
        {
            Dictionary<string, List<Account>> services = Load();
            if (!services.ContainsKey(serviceId))
                services[serviceId] = new List<Account>();
            services[serviceId].RemoveAll(saved => saved.Username == account.Username);
            services[serviceId].Add(account);
            Store(services);
        }

        public override void Delete(Account account, string serviceId)
        {
            Dictionary<string, List<Account>> services = Load();
            if (services.ContainsKey(serviceId))
                services[serviceId].RemoveAll(saved => saved.Username == account.Username);
            Store(services);
        }
    }
}
