using System.Collections.Generic;

namespace BusinessObjects.BusinessObjects;

/// <summary>
/// Static metadata for one user-configurable setting.
/// </summary>
/// <param name="Key">Settings.propertyname key.</param>
/// <param name="Label">Primary display label.</param>
/// <param name="Default">Value used when no Settings row exists.</param>
/// <param name="Min">For numeric kinds, lower bound.</param>
/// <param name="Max">For numeric kinds, upper bound.</param>
/// <param name="MaxLength">For text kinds, optional length cap.</param>
/// <param name="Pattern">Optional regex for validation.</param>
/// <param name="PatternHint">Plain-language hint shown when Pattern fails.</param>
/// <param name="Order">Display order within its area.</param>
public record SettingDefinition(
    string Key,
    string Area,
    string Label,
    string Description,
    SettingKind Kind,
    SettingSource Source,
    string? Default,
    bool Required,
    decimal? Min,
    decimal? Max,
    int? MaxLength,
    string? Pattern,
    string? PatternHint,
    string? EffectNote,
    int Order);

/// <summary>
/// Resolved effective value for a single key + a tag saying where it came
/// from (so the UI can show "is default" vs explicitly set).
/// </summary>
public record SettingValue(
    string Key,
    string? Value,
    bool IsDefault,
    bool IsSet,
    string? ResolvedHint);

/// <summary>
/// A flat list of resolved settings values plus the stored Settings rows.
/// </summary>
public record SettingsSnapshot(
    IReadOnlyList<SettingValue> Values,
    IReadOnlyList<Settings> Advanced);

/// <summary>
/// One change request for a single setting key.
/// </summary>
public record SettingChange(string Key, string Value, string? Description = null);

/// <summary>
/// The set of changes to save.
/// </summary>
public record SettingsSaveRequest(IReadOnlyList<SettingChange> Changes);

/// <summary>
/// Per-key errors and per-key warnings from a save.
/// </summary>
public record SettingsSaveResult(
    IReadOnlyDictionary<string, string> Errors,
    IReadOnlyDictionary<string, string> Warnings);
