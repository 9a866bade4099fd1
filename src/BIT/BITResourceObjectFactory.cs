/*
 * Maps a resource type to a newly created display object by calling that object type's static
 * Create method. A single switch covers every supported type, and the three stave-related types
 * share the stave layer object. Any type not listed falls through to default and yields null, so
 * callers must handle a null result.
 */
using UnityEngine;

namespace BIT
{
    public class BITResourceObjectFactory
    {
        public BITResourceObjectFactory()
        {

        }

        /// <summary>
        /// Static, so the empty constructor above is not needed to use it.
        /// </summary>
        public static IBITResourceObject CreateObject(ResourceType resuorceType)
        {
            IBITResourceObject bitObject = null;

            switch (resuorceType)
            {
                case ResourceType.ResourceType_Text:
                    bitObject = ScrollText.Create();
                    break;
                case ResourceType.ResourceType_BlueTooth:
                    bitObject = BLEInfo.Create();
                    break;
                case ResourceType.ResourceType_Image:
                    bitObject = BITImage.Create();
                    break;
                case ResourceType.ResourceType_Video:
                    bitObject = BITVideoPlayer.Create();
                    break;
                case ResourceType.ResourceType_Chord:
                    bitObject = ChordScroll.Create();
                    break;
                case ResourceType.ResourceType_Tuner:
                    bitObject = GuitarTuner.Create();
                    break;
                case ResourceType.ResourceType_Metronome:
                    bitObject = Metronome.Create();
                    break;
                case ResourceType.ResourceType_TipsText:
                    bitObject = TipsText.Create();
                    break;
                case ResourceType.ResourceType_Stave:
                // Plain stave and both video-stave variants fall through to the same stave layer
                // creation.
                case ResourceType.ResourceType_VideoStaveInternal:
                case ResourceType.ResourceType_VideoStaveExternal:
                    bitObject = CCStaveLayer.Create();
                    break;
                case ResourceType.ResourceType_Ex:
                    bitObject = BITExpand.Create();
                    break;
                case ResourceType.ResourceType_Quiz:
                    bitObject = BITQuiz.Create();
                    break;
                case ResourceType.ResourceType_AIGamePractice:
                    bitObject = AIGamePractice.Create();
                    break;
                // Unlisted types leave bitObject null, which is what gets returned.
                default:
                    break;
            }

            return bitObject;
        }
    }
}
