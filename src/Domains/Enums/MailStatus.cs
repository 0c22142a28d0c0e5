/*
 * Tracks a mail's sending state, with a Description text on each member that can be read through
 * reflection.
 */
using System.ComponentModel;

namespace Com.Brimedor.Domains.Enums;

public enum MailStatus
{
    [Description("mail in waiting")]
    INPROGRESS = 1,
    [Description("mail sent by scheduler")]
    SENT = 2,
    [Description("sending failed")]
    FAILED = 3
}
