// Stand-in for AVPro Video's DisplayUGUI: the uGUI graphic that would show a MediaPlayer's frames; keeps its settings.
using UnityEngine;
using UnityEngine.UI;

namespace RenderHeads.Media.AVProVideo
{
    public class DisplayUGUI : MaskableGraphic
    {
        public MediaPlayer _mediaPlayer;
        public ScaleMode _scaleMode = ScaleMode.ScaleToFit;
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }
}
