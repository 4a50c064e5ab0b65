/*
 * Keeps four sync timestamps and persists them as JSON in an AppData folder beside the running
 * assembly. GetRuntimeVariables loads them and falls back to defaults, and Save writes the current
 * values back, replacing the file.
 */
using System.Data.SqlTypes;
using Newtonsoft.Json;

namespace Renraro.ShopifyConnector.Model;

public class RuntimeVariables
{
    /// <summary>
    /// If the assembly location has no directory, the path becomes relative to the current
    /// directory.
    /// </summary>
    private static readonly string _fileName = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? "", "AppData", "RuntimeVariables.json");
    
    public DateTimeOffset LastSuccessfulProductsUpdateModifiedFrom { get; set; }
    public DateTimeOffset LastSuccessfulProductsUpdateModifiedTo { get; set; }
    public DateTimeOffset LastDeltaSync { get; set; }
    public DateTimeOffset LastFullSync { get; set; }

    /// <summary>
    /// Every timestamp defaults to one day after the smallest SqlDateTime value, at UTC offset
    /// zero.
    /// </summary>
    private RuntimeVariables()
    {
        //Create default variables
        LastSuccessfulProductsUpdateModifiedFrom =
            new DateTimeOffset(SqlDateTime.MinValue.Value, TimeSpan.Zero).AddDays(1);
        LastSuccessfulProductsUpdateModifiedTo =
            new DateTimeOffset(SqlDateTime.MinValue.Value, TimeSpan.Zero).AddDays(1);
        LastDeltaSync = new DateTimeOffset(SqlDateTime.MinValue.Value, TimeSpan.Zero).AddDays(1);
        LastFullSync = new DateTimeOffset(SqlDateTime.MinValue.Value, TimeSpan.Zero).AddDays(1);
    }

    public void Save()
    {
        // Creates AppData if it is missing; File.CreateText then truncates any existing file.
        Directory.CreateDirectory(Path.GetDirectoryName(_fileName) ?? throw new FileNotFoundException());
        using (StreamWriter file = File.CreateText(_fileName))
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(file, this);
        }
    }

    public static RuntimeVariables GetRuntimeVariables()
    {
        RuntimeVariables? runtimeVariables = null;
        // A missing or unreadable file, invalid JSON or any other exception gives the defaults. A
        // JSON null does too, so the method never returns null.
        try
        {
            using (StreamReader file = File.OpenText(_fileName))
            {
                JsonSerializer serializer = new JsonSerializer();
                runtimeVariables = serializer.Deserialize(file, typeof(RuntimeVariables)) as RuntimeVariables ??
                                   new RuntimeVariables();
            }
        }
        catch (Exception)
        {
            runtimeVariables = new RuntimeVariables();
        }

        return runtimeVariables;
    }
}
