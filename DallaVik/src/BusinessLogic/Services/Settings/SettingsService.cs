using System.Globalization;
using BusinessLogic.Repo.Domain;
using BusinessObjects.BusinessObjects;
using Microsoft.Extensions.Configuration;
using NHibernate.Linq;
using Serilog;
using StoredSetting = BusinessObjects.BusinessObjects.Settings;

namespace BusinessLogic.Services.Settings;

/// <summary>
/// The settings page: the schema (SettingsCatalog), the effective values and stored rows, and
/// saving. Database settings are saved to the Settings rows; AppSettings ones are read from the
/// configuration and cannot be saved here. A Secret's value is never handed to a client.
/// </summary>
public class SettingsService
{
    private static readonly ILogger log = Log.ForContext<SettingsService>();
    private readonly IConfiguration configuration;

    public SettingsService(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public IReadOnlyList<SettingDefinition> GetSchema() => SettingsCatalog.All;

    /// <summary>The effective value, secrets included: for the code that reads the setting, never for a client.</summary>
    public string GetValue(string key)
    {
        var definition = SettingsCatalog.Find(key) ?? throw new ArgumentException("Unknown setting " + key);
        var stored = definition.Source == SettingSource.AppSettings
            ? configuration[key]
            : ConnectionHelper.WithSession(session => session.Query<DBSettings>()
                .Where(s => s.Propertyname == key).Select(s => s.Value).FirstOrDefault());
        return string.IsNullOrEmpty(stored) ? definition.Default : stored;
    }

    public SettingsSnapshot GetSnapshot()
    {
        var rows = ConnectionHelper.WithSession(session => session.Query<DBSettings>().ToList());
        var values = SettingsCatalog.All.Select(d =>
        {
            var stored = d.Source == SettingSource.AppSettings
                ? configuration[d.Key]
                : rows.FirstOrDefault(r => r.Propertyname == d.Key)?.Value;
            var isDefault = string.IsNullOrEmpty(stored);
            var value = isDefault ? d.Default : stored;
            return new SettingValue(d.Key, d.Kind == SettingKind.Secret ? null : value, isDefault, !string.IsNullOrEmpty(value),
                isDefault ? "default" : d.Source == SettingSource.AppSettings ? "configuration" : "stored");
        }).ToList();
        var advanced = rows.Select(r => new StoredSetting
        {
            Id = r.Id,
            Propertyname = r.Propertyname,
            Value = SettingsCatalog.Find(r.Propertyname)?.Kind == SettingKind.Secret ? null : r.Value,
            Description = r.Description
        }).ToList();
        return new SettingsSnapshot(values, advanced);
    }

    /// <summary>
    /// All changes are checked first; when any is invalid nothing is saved and each bad key gets
    /// its error. An empty value removes the stored row, so the default applies again.
    /// </summary>
    public SettingsSaveResult Save(SettingsSaveRequest request)
    {
        var errors = new Dictionary<string, string>();
        var warnings = new Dictionary<string, string>();
        var accepted = new List<(SettingChange Change, string Value)>();
        foreach (var change in request.Changes)
        {
            var definition = SettingsCatalog.Find(change?.Key);
            var error = Validate(definition, change?.Value, out var value);
            if (error != null)
            {
                errors[change?.Key ?? ""] = error;
                continue;
            }
            accepted.Add((change, value));
            if (definition.EffectNote != null) warnings[definition.Key] = definition.EffectNote;
        }
        if (errors.Count > 0)
            return new SettingsSaveResult(errors, new Dictionary<string, string>());

        ConnectionHelper.WithSession(session =>
        {
            using var tx = session.BeginTransaction();
            foreach (var (change, value) in accepted)
            {
                var row = session.Query<DBSettings>().FirstOrDefault(s => s.Propertyname == change.Key);
                if (string.IsNullOrEmpty(value))
                {
                    if (row != null) session.Delete(row);
                    continue;
                }
                row ??= new DBSettings { Propertyname = change.Key };
                row.Value = value;
                row.Description = change.Description ?? row.Description;
                session.SaveOrUpdate(row);
            }
            tx.Commit();
            return accepted.Count;
        });
        log.Information("Saved settings {Keys}", string.Join(", ", accepted.Select(a => a.Change.Key)));
        return new SettingsSaveResult(errors, warnings);
    }

    /// <summary>Null when the value may be saved; value comes back trimmed and, for a Boolean, as "true" or "false".</summary>
    private static string Validate(SettingDefinition definition, string raw, out string value)
    {
        value = raw?.Trim();
        if (definition == null) return "Unknown setting.";
        if (definition.Source == SettingSource.AppSettings)
            return "Read from the configuration (appsettings.json, environment or command line); it cannot be saved here.";
        if (string.IsNullOrEmpty(value)) return null;
        switch (definition.Kind)
        {
            case SettingKind.Boolean:
                if (!bool.TryParse(value, out var flag)) return "Must be true or false.";
                value = flag ? "true" : "false";
                return null;
            case SettingKind.Integer:
                if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                    return "Must be a whole number.";
                if (number < definition.Min) return $"Must be at least {definition.Min}.";
                if (number > definition.Max) return $"Must be at most {definition.Max}.";
                return null;
            default:
                return null;
        }
    }
}
