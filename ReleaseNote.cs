/*
 * Holds the text of the program's release notes as one constant string.
 */
namespace DALLAVIO
{
    class ReleaseNote
    {
        /// <summary>
        /// A compile-time constant with embedded CRLF line breaks, ready to show in a multiline
        /// text control.
        /// </summary>
        public const string Note = "New functions:\r\n" + 
            "v1.4  20201201\r\n" +
            "1.add releasenote.\r\n" +
            "2.optimize plot function.\r\n" +
            "3.add demo_form to adjust thr or send cmd.\r\n" +
            "4.add dbg_form to test debugmode, or self_check & save log to txtfiles.\r\n" +
            "5.add system crash log save.\r\n";
    }
}
