using System;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

// The environment is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cytabex.Tests
{
    /// <summary>
    /// Points the Exchange stand-in in stubs/ at a state file of this test's own, in a folder that
    /// is deleted afterwards, and the registry stand-in at the given registry export, if any.
    /// </summary>
    public sealed class StubEnvironment : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cytabex-" + Guid.NewGuid().ToString("N"));
        private readonly string root = AppContext.BaseDirectory;

        public StubEnvironment(string registryExport = null)
        {
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root);
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("PSModulePath", Path.Combine(root, "stubs"));
            Environment.SetEnvironmentVariable("EXCHANGE_STUB_STATE", PathOf("state.json"));
            string registryFile = null;
            if (registryExport != null)
            {
                registryFile = PathOf("exchange.reg");
                File.WriteAllText(registryFile, "Windows Registry Editor Version 5.00\r\n\r\n" + registryExport);
            }
            Environment.SetEnvironmentVariable("REGISTRY_STUB_FILE", registryFile);
        }

        public string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        public string WriteFile(string name, string text)
        {
            File.WriteAllText(PathOf(name), text);
            return PathOf(name);
        }

        /// <summary>The organisation as the stand-in last saved it.</summary>
        public JsonNode State()
        {
            return JsonNode.Parse(File.ReadAllText(PathOf("state.json")));
        }

        /// <summary>Adds a record to one of the organisation's lists, starting from the seed.</summary>
        public void Add(string list, string record)
        {
            string path = File.Exists(PathOf("state.json")) ? PathOf("state.json") : Path.Combine(root, "stubs", "exchange-seed.json");
            JsonNode state = JsonNode.Parse(File.ReadAllText(path));
            state[list].AsArray().Add(JsonNode.Parse(record));
            File.WriteAllText(PathOf("state.json"), state.ToJsonString());
        }

        public JsonNode User(string name)
        {
            foreach (JsonNode user in State()["Users"].AsArray())
                if ((string)user["Name"] == name)
                    return user;
            return null;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
