namespace DSigner.Properties
{
    using System.Configuration;

    internal sealed partial class Settings
    {
        public Settings()
        {
            // Mono's settings provider saves a value still at its default as empty, so each value is set to
            // itself before a save: it is then saved as it reads.
            this.SettingsSaving += (sender, e) =>
            {
                foreach (SettingsPropertyValue value in this.PropertyValues)
                    value.PropertyValue = value.PropertyValue;
            };
        }
    }
}
