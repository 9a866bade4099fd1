/*
 * Declares an empty class CallbackDelegate inside a namespace of the same name.
 */
using UnityEngine;

namespace CallbackDelegate
{
    class CallbackDelegate
    {
    }


}
