/*
 * Carries a boolean result callback and a SetPassword flag through navigation.
 */
using System;

namespace JALNENIX.Infrastructure.NavParams
{
    internal class PasswordNavParam
    {
        public Action<bool> ResponseCallback { get; set; }
        public bool SetPassword { get; set; }
    }
}
