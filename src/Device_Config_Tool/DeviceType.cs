namespace Device_Config_Tool
{
    // In the order of ComboBox_Type's items: the code casts SelectedIndex to it and back.
    public enum DeviceType
    {
        /// <summary>
        /// Saved projects store these names, so renaming one breaks reading older project files.
        /// </summary>
        ADAU1452,
        ADAU1701
    }
}
