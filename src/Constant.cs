namespace FTSWTool
{
    static class Constant
    {
        /// <summary>
        /// HID keyboard/keypad usage page, the page a new shortcut starts on.
        /// </summary>
        public const byte PAGE_KEY_BOARD_KEYPAD = FootSwitch.FS_PAGE_KEYBOARD;

        /// <summary>
        /// Button ids in the order SortTemplateButtonList reads them: POS_0, POS_2, POS_1, POS_3
        /// gives left, center, right, top.
        /// </summary>
        public const byte POS_0 = FootSwitch.FS_ID_LEFT;
        public const byte POS_1 = FootSwitch.FS_ID_RIGHT;
        public const byte POS_2 = FootSwitch.FS_ID_CENTER;
        public const byte POS_3 = FootSwitch.FS_ID_TOP;
    }
}
