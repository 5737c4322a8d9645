/*
 * Stores one callback for granted and one for denied permissions and forwards the permission name
 * to the matching one, skipping a null callback.
 */
using System;

public class AndroidPermissionCallback {
    private event Action<string> OnPermissionGrantedAction;
    private event Action<string> OnPermissionDeniedAction;

    public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback) {
        OnPermissionGrantedAction = onGrantedCallback;
        OnPermissionDeniedAction = onDeniedCallback;
    }

    /// <summary>
    /// Virtual, so a subclass can replace the forwarding.
    /// </summary>
    public virtual void OnPermissionGranted(string permissionName) {
        if (OnPermissionGrantedAction != null) {
            OnPermissionGrantedAction(permissionName);
        }
    }

    public virtual void OnPermissionDenied(string permissionName) {
        if (OnPermissionDeniedAction != null) {
            OnPermissionDeniedAction(permissionName);
        }
    }
}
