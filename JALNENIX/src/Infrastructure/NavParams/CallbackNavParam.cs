/*
 * Carries a callback that receives a boolean result through navigation.
 */
using System;

namespace JALNENIX.Infrastructure.NavParams
{
    public class CallbackNavParam
    {
        public Action<bool> ResponseCallback { get; set; }
    }
}
