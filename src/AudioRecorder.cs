/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
using UnityEngine;

delegate void AudioRecorderSuccessCallback();
