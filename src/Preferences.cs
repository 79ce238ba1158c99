using System.Collections.Generic;

/// <summary>
/// Holds a label, a list of tags and an enabled flag
/// </summary>
public sealed class Preferences
{
    /// <summary>
    /// List of tags
    /// </summary>
    List<string> tags;

    /// <summary>
    /// The label
    /// </summary>
    string label;

    /// <summary>
    /// Whether the preferences are enabled or not
    /// </summary>
    bool enabled;

    /// <summary>
    /// Construct new Preferences object
    /// </summary>
    public Preferences()
    {
        // Tags start as an empty list rather than null, so callers can add to GetTags() straight
        // away.
        tags = new List<string>();
    }

    /// <summary>
    /// Get the label
    /// </summary>
    /// <returns>The label</returns>
    public string GetLabel()
    {
        // Null until SetLabel has been called.
        return label;
    }

    /// <summary>
    /// Set the label
    /// </summary>
    /// <param name="newLabel">The label to use</param>
    public void SetLabel(string newLabel)
    {
        label = newLabel;
    }

    /// <summary>
    /// Return the tags
    /// </summary>
    /// <returns>List of tag strings</returns>
    public List<string> GetTags()
    {
        // Returns the live list, not a copy, so any change a caller makes alters these preferences
        // directly.
        return tags;
    }

    /// <summary>
    /// Get whether the preferences are enabled or not
    /// </summary>
    /// <returns>true if enabled false if not</returns>
    public bool GetEnabled()
    {
        return enabled;
    }

    /// <summary>
    /// Set whether the preferences are enabled or not
    /// </summary>
    /// <param name="value">true to enable, false to disable</param>
    public void SetEnabled(bool value)
    {
        enabled = value;
    }
}
