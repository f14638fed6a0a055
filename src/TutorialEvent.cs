/// <summary>
/// チュートリアルイベント
/// チュートリアル区間へ入る度に発行される
/// </summary>
public class TutorialEvent
{
  // チュートリアルシーン（グループ）
  public TutorialScene scene;
  // チュートリアルの内容
  public Tutorial tutorial;
}
