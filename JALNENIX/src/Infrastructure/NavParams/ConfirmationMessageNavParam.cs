/*
 * Carries a message, a key, two button captions and a callback that receives the boolean answer,
 * all passed through navigation.
 */
using System;

namespace JALNENIX.Infrastructure.NavParams
{
    public class ConfirmationMessageNavParam
    {
        public Action<bool> ResponseCallback { get; set; }
        public string Key { get; set; }
        public string PrimaryButton { get; set; }
        public string SecondaryButton { get; set; }
        public string Message { get; set; }
    }
}
