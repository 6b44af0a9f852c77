using System;

namespace BriroVan.Integration.Agent.UI.FormSettings
{
    /// <summary>
    /// The points at which UISettingManager tells a registered form about loading and saving.
    /// </summary>
    public enum UISettingManagerEventType
    {
        BeforeGet,
        AfterGet,
        BeforeSave,
        AfterSave
    }

    public delegate void UISettingManagerEventHandler(object sender, UISettingManagerEventArgs e);

    public class UISettingManagerEventArgs : EventArgs
    {
        public UISettingManagerEventArgs(UISettingManagerEventType eventType)
        {
            this.EventType = eventType;
        }

        public UISettingManagerEventType EventType { get; private set; }
    }
}
