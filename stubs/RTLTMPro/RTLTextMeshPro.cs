// Stand-in for RTLTMPro's RTLTextMeshPro: a right-to-left text label; reshaping the letters is a rendering step, so text is kept as given.
using TMPro;

namespace RTLTMPro
{
    public class RTLTextMeshPro : TextMeshProUGUI
    {
        public bool PreserveNumbers { get; set; }
        public bool FixTags { get; set; } = true;
    }
}
