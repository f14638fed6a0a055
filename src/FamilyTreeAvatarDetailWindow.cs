/// <summary>
/// Window type the tree card opens by name, then searches for a FamilyTreeAvatarDetailView inside
/// it.
/// </summary>
public class FamilyTreeAvatarDetailWindow : WindowUI {
}
