/*
 * Keeps at most one live avatar per NPC kind in a dictionary, creating it on the first call and
 * reusing it afterwards. Each CallAvatar variant sends that avatar to a facility, to a point or
 * into a ComStatus, and clears its arrival callback, so a new call cancels a pending ReturnAvatar.
 * ReturnAvatar sets a callback that removes the avatar and its entry once the avatar invokes
 * onArrivedTargetFacility. Hituji avatars and mockups are created fresh on each call and never
 * enter the dictionary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 施設から独立して動く執事・メイド・先生を一元管理する
/// </summary>
public class NPCAvatarManager : SingletonBehaviour<NPCAvatarManager>
{

    [SerializeField] Prefab hitujiAvatarPrefab;
    [SerializeField] Prefab nguiHitujiAvatarPrefab;

    /// <summary>
    /// One entry per NPC kind; entries go only through the ReturnAvatar callback or when a level
    /// loads.
    /// </summary>
    Dictionary<NPCAvatar, AvatarControl> npcs = new Dictionary<NPCAvatar, AvatarControl>();

    AvatarModel Model(NPCAvatar npc)
    {
        switch (npc) {

            case NPCAvatar.Butler:          return AvatarModel.Dummy.Butler;
            case NPCAvatar.Maid:            return AvatarModel.Dummy.Maid;
            case NPCAvatar.PhysicalTeacher: return AvatarModel.Dummy.PhysicalTeacher;
            case NPCAvatar.CharmTeacher:    return AvatarModel.Dummy.CharmTeacher;
            case NPCAvatar.BrainTeacher:    return AvatarModel.Dummy.BrainTeacher;
            case NPCAvatar.AlmightyTeacher: return AvatarModel.Dummy.AlmightyTeacher;

            // Kinds not listed get a null model, which FindOrGenerate passes straight to
            // GenerateControl.
            default: return null;
        }
    }

    public AvatarControl CallAvatar(NPCAvatar npc, FacilityBase target, bool immediate = false, Vector3? startAt = null)
    {
        AvatarControl avatar = FindOrGenerate(npc, startAt);

        if (immediate) {
            avatar.PutToTarget(target);
        } else {
            avatar.MoveToTarget(target);
        }

        avatar.Facility = target;
        // Clearing the callback cancels a ReturnAvatar still in progress, so the avatar is kept
        // instead of being removed on arrival.
        avatar.onArrivedTargetFacility = null;

        return avatar;
    }

    public AvatarControl CallAvatar(NPCAvatar npc, Vector3 target, bool immediate = false, Vector3? startAt = null)
    {
        AvatarControl avatar = FindOrGenerate(npc, startAt);

        if (immediate) {
            avatar.PutToTarget(target);
        } else {
            // The move uses only x and y, while PutToTarget receives the full Vector3.
            avatar.MoveToTarget((Vector2)target);
        }

        avatar.onArrivedTargetFacility = null;

        return avatar;
    }

    public AvatarControl CallAvatar(NPCAvatar npc, ComStatus comStatus, Vector3? startAt = null, FacilityBase linkFacility = null)
    {
        AvatarControl avatar = FindOrGenerate(npc, startAt);
        avatar.SetComStatus(comStatus);

        if (linkFacility != null) { avatar.Facility = linkFacility; }

        avatar.onArrivedTargetFacility = null;

        return avatar;
    }

    public AvatarControl CallHitujiAvatar()
    {
        // Each call makes a new instance under this object; it is not tracked in npcs.
        var avatarObject = Util.InstantiateTo(gameObject, hitujiAvatarPrefab);
        var control = avatarObject.GetComponent<AvatarControl>();

        control.InitializeHituji();

        IngameTerritory.Instance.PutAvatar(control);

        return control;
    }

    public NGUIAvatarControl AcquireNGUIHitujiAvatar(GameObject targetParent, int depth = 0, bool flip = false)
    {
        var avatarObject = Util.InstantiateTo(targetParent, nguiHitujiAvatarPrefab);
        var control = avatarObject.GetComponent<NGUIAvatarControl>();

        var scale = control.transform.localScale;
        // Only the sign of x changes: a scale.x of 2 becomes -2 with flip, and -2 becomes 2
        // without it.
        scale.x = flip ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
        control.transform.localScale = scale;

        return control;
    }

    AvatarControl FindOrGenerate(NPCAvatar npc, Vector3? startAt = null)
    {
        AvatarControl result;
        if (!npcs.ContainsKey(npc)) {
            result = AvatarManager.Instance.GenerateControl(Model(npc));
            IngameTerritory.Instance.PutAvatar(result);
            result.gameObject.name = npc.ToString();

            if (startAt != null) {
                result.Position = startAt.Value;
            } else {
                // Without startAt, the avatar appears at the territory entrance.
                result.Position = IngameTerritory.Instance.TerritoryEntrance;
            }

            npcs.Add(npc, result);


            // Teachers also get their own animation and a TeacherControl component; other kinds
            // keep the default animation.
            if (IsTeacher(npc)) {
                var animation = AvatarManager.Instance.FindAvatarAnimation(GetTeacherAnimationName(npc));
                result.OverrideAnimation(animation);

                result.gameObject.AddComponent<TeacherControl>();
            }

        } else {
            result = npcs[npc];
        }

        return result;
    }

    public string GetTeacherAnimationName(NPCAvatar npc)
    {
        switch (npc) {
            case NPCAvatar.AlmightyTeacher: return "AlmightyTeacher";
            case NPCAvatar.BrainTeacher: return "BrainTeacher";
            case NPCAvatar.CharmTeacher: return "CharmTeacher";
            case NPCAvatar.PhysicalTeacher: return "PhysicalTeacher";
        }

        // Kinds that are not teachers fall back to the AlmightyTeacher name.
        return "AlmightyTeacher";
    }

    public void ReturnAvatar(NPCAvatar npc, Vector3 returnAt, Action<AvatarControl> onReturned = null)
    {
        // 管理外のアバターに対する操作はキャンセルする
        if (npcs.ContainsKey(npc)) {
            var control = npcs[npc];

            control.MoveToTarget((Vector2)returnAt);
            // Facility is cleared at once, before the avatar arrives.
            control.Facility = null;

            // On arrival, onReturned runs first, while the avatar still exists; then the avatar is
            // removed and its entry dropped, so the next call generates a fresh one.
            control.onArrivedTargetFacility = (c) =>
            {
                if (onReturned != null) { onReturned(control); }
                AvatarManager.Instance.RemoveAvatar(control);
                npcs.Remove(npc);
            };
        }
    }

    public void ReturnAvatar(NPCAvatar npc, ComStatus comStatus, Action<AvatarControl> onReturned = null)
    {
        // 管理外のアバターに対する操作はキャンセルする
        if (npcs.ContainsKey(npc)) {
            var control = npcs[npc];

            control.SetComStatus(comStatus);
            control.Facility = null;

            control.onArrivedTargetFacility = (c) =>
            {
                if (onReturned != null) { onReturned(control); }
                AvatarManager.Instance.RemoveAvatar(control);
                npcs.Remove(npc);
            };
        }
    }

    public AvatarControl GenerateMockup(NPCAvatar npc)
    {
        var control = AvatarManager.Instance.GenerateControl(Model(npc));
        control.gameObject.name = "Mockup" + npc.ToString();
        // The mockup disables its own control once ready. Without its CircleCollider2D, it is
        // neither placed in the territory nor tracked.
        control.onReady = () => control.enabled = false;

        UnityEngine.Object.Destroy(control.gameObject.GetComponent<CircleCollider2D>());

        return control;
    }

    void OnLevelWasLoaded(int level)
    {
        // Only the mapping is forgotten; the next call for any kind generates a new avatar.
        npcs.Clear();
    }

    bool IsTeacher(NPCAvatar npc)
    {
        switch (npc) {
            case NPCAvatar.PhysicalTeacher:
            case NPCAvatar.CharmTeacher:
            case NPCAvatar.BrainTeacher:
            case NPCAvatar.AlmightyTeacher: return true;
            default: return false;
        }
    }
}
