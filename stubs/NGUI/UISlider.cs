// Stand-in for NGUI's UISlider: a progress bar that can be dragged. It keeps its value like the bar.
public class UISlider : UIProgressBar
{
}
