/*
 * Shows an avatar's generated icon on the UITexture on the same object. Assigning Model asks
 * AvatarIconManager for an icon, retains it, and copies its texture over when it reports ready.
 * Assigning null or destroying the object clears the texture and releases the icon.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class AvatarIconView : MonoBehaviour { 
    private AvatarModel model;
    private AvatarIcon icon;
    private UITexture iconTexture;

    public AvatarModel Model {
        set {
            model = value;
            if (model != null) {
                GenerateIcon();
            } else {
                ReleaseIcon();
            }
        }
    }

    private void GenerateIcon() {
        // Releasing first means a view holds at most one retained icon, so reassigning Model drops
        // the retain on the previous icon.
        ReleaseIcon();
        icon = SingletonBehaviour<AvatarIconManager>.Instance.Generate(model);
        icon.Retain();
        AvatarIcon generated = icon;
        icon.OnReady = () => {
            // The icon may have been released, replaced or the texture gone before the icon becomes ready.
            if (icon != null && icon == generated && iconTexture != null) {
                iconTexture.mainTexture = icon.Texture;
                // onSuccess runs only while its target exists; the Equals(null) check also rejects
                // a Unity object that has been destroyed.
                if ((onSuccess != null) && onSuccess.Target != null && !onSuccess.Target.Equals(null))
                {
                    onSuccess();
                }
            }
        };
    }

    private void ReleaseIcon() {
        if (icon == null) {
            return;
        }
        iconTexture.mainTexture = null;
        icon.Release();
        icon = null;
    }

    private void OnDestroy() {
        ReleaseIcon();
    }

    public Action onSuccess;

    public void Awake()
    {
        iconTexture = GetComponent<UITexture>();
        iconTexture.width = 92;
        iconTexture.height = 112;
    }
}
