/*
 * Keeps one pooled off-screen notification per registered entity, placed under a named UI parent
 * and tied to a default and a selected bounds panel. Init must run before Register does anything,
 * and Reset deregisters everything and requires Init again. Each FixedUpdate compares the
 * visibility conditions with the last state applied and switches all notifications on or off only
 * when they differ. A lock guards the registered-entity map.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class OffScreenNotifMgr
{
    private OffScreenNotifMgr()
    {
    }
    
    public static OffScreenNotifMgr Instance
    {
        get
        {
            return m_instance;
        }
    }
    
    
    
    
    private static readonly OffScreenNotifMgr m_instance;
    
    private const string NOTIF_PREFAB_NAME = "OffScreenNotif";
    private const string NOTIF_PARENT_NAME = "Off-Screen Notifications";
    private const string DEFAULT_BOUNDS_NAME = "DefaultBounds";
    private const string SELECTED_BOUNDS_NAME = "SelectedBounds";

    private readonly object m_syncRoot = new object ();
    private GameObject m_notifPrefab;
    private GameObject m_parent;
    private UIPanel m_defaultPanel;
    private UIPanel m_selectedPanel;
    private readonly Dictionary<EntityController, OffScreenNotifController> m_registered =
        new Dictionary<EntityController, OffScreenNotifController> ();

    private bool m_areNotifsForceDeactivated;
    private bool m_initialized;
    
    
    /// <summary>
    /// An explicit static constructor makes the instance exist before first use of the type.
    /// </summary>
    static OffScreenNotifMgr()
    {
        m_instance = new OffScreenNotifMgr ();
    }

    /// <summary>
    /// The prefab is loaded on first use and referenced against m_parent, so it depends on Init
    /// having run.
    /// </summary>
    private GameObject NotifPrefab
    {
        get
        {
            if (m_notifPrefab == null)
            {
                m_notifPrefab = UIAssetMgr.LoadPrefab(NOTIF_PREFAB_NAME);
                UIAssetMgr.AddRef(NOTIF_PREFAB_NAME, UIAssetConfig.AssetType.prefab, m_parent.gameObject);
            }
            return m_notifPrefab;
        }
    }

    /// <summary>
    /// Visible only after Init, with rails off, outside map editor mode, at the peaceful home and
    /// with no window open.
    /// </summary>
    private bool ShouldNotifsBeVisible
    {
        get
        {
            return (m_initialized && !RailsMgr.Instance.IsEnabled() && !(GlobalVars.inMapEditorMode
                                       || !Main.GetInstance ().IsAtPeacefulHome () || WinMgr.GetInstance().IsAnyWindowOpen));
        }
    }
    public void Init ()
    {
        m_parent = Main.GetInstance().uiRoot.transform.Find(NOTIF_PARENT_NAME).gameObject;
        m_defaultPanel = m_parent.transform.Find(DEFAULT_BOUNDS_NAME).GetComponent<UIPanel>();
        m_selectedPanel = m_parent.transform.Find(SELECTED_BOUNDS_NAME).GetComponent<UIPanel>();
        m_initialized = true;
    }

    public void Reset()
    {
        if (!m_initialized)
        {
            return;
        }

        // The flag is cleared after deregistering, since Deregister returns early when not
        // initialized.
        List<EntityController> registeredTargets;
        lock (m_syncRoot)
        {   
            // Keys are copied under the lock and deregistered afterwards, since Deregister removes
            // entries from the map.
            registeredTargets = new List<EntityController>(m_registered.Keys);
        }

        foreach (var target in registeredTargets._foreach())
        {
            Deregister(target);
        }
        m_initialized = false;
    }
    
    public void Register(EntityController targetToRegister)
    {
        // m_initialized is tested first, so NotifPrefab, which needs m_parent, isn't evaluated
        // before Init.
        if (!m_initialized || targetToRegister == null || NotifPrefab == null)
        {
            return;
        }
        
        lock (m_syncRoot)
        {
            // Entity types switched off in GlobalVars get no notification, and an already
            // registered entity is skipped.
            if (!GlobalVars.OffScreenNotifSwitches.GetValue(targetToRegister.entityId))
            {
                return;
            }

            if (!m_registered.ContainsKey(targetToRegister))
            {
                OffScreenNotifController newNotif = CreateNotificationForGameObject(targetToRegister.gameObject);
                if (newNotif == null)
                {
                    return;
                }
                
                m_registered.Add(targetToRegister, newNotif);
                SetNotificationActive(newNotif, true);
            }
        }
    }
    
    public void Deregister(EntityController targetToDeregister)
    {
        if (targetToDeregister == null || !m_initialized)
        {
            return;
        }
        
        lock (m_syncRoot)
        {
            if (!m_registered.ContainsKey(targetToDeregister))
            {
                return;
            }

            var notifToDeregister = m_registered[targetToDeregister];
            // The controller is prepared before its object goes back to the pool, and the map
            // entry is removed last.
            notifToDeregister.PrepareToDeregister();

            if (NotifPrefab != null)
            {
                GameObjectFactory.PutOneBackFromPrefab(NotifPrefab, notifToDeregister.gameObject);
            }
            
            m_registered.Remove(targetToDeregister);
        }
    }
    
    public void FixedUpdate ()
    {
        if (!m_initialized)
        {
            return;
        }

        // m_areNotifsForceDeactivated records the last state applied, so DeactivateAll and
        // ActivateAll run only on a change.
        if (!ShouldNotifsBeVisible && !m_areNotifsForceDeactivated)
        {
            DeactivateAll();
        }
        else if (ShouldNotifsBeVisible && m_areNotifsForceDeactivated)
        {
            ActivateAll();
        }
    }
    
    private void DeactivateAll()
    {
        m_areNotifsForceDeactivated = true;
            
        lock (m_syncRoot)
        {
            foreach (var notif in m_registered.Values._foreach())
            {
                SetNotificationActive(notif, false);
            }      
        }
    }
    
    private void ActivateAll()
    {
        // The flag is cleared before the loop, or SetNotificationActive would refuse every
        // activation.
        m_areNotifsForceDeactivated = false;
            
        lock (m_syncRoot)
        {
            foreach (var notif in m_registered.Values._foreach())
            {
                SetNotificationActive(notif, true);
            }
        }
    }

    private void SetNotificationActive(OffScreenNotifController notif, bool setToActive)
    {
        // Deactivation is always applied to a live controller; activation is refused while forced
        // off or while notifications shouldn't be visible.
        if (!notif || (m_areNotifsForceDeactivated && setToActive) ||
            (!ShouldNotifsBeVisible && setToActive))
        {
            return;
        }
            
        notif.gameObject.SetActive(setToActive);
    }
    
    private OffScreenNotifController CreateNotificationForGameObject (GameObject target)
    {
        if (target == null)
        {
            DBG.Log ("Attempted to make an off-screen notification for a null target.", DBG.LogSeverity.ERROR);
            return null;
        }
        
        if (NotifPrefab == null)
        {
            DBG.Log ("Attempted to make an off-screen notification with a null prefab. Bundles may not have loaded yet.");
            return null;
        }
        
        // The object comes from the pool and is linked to its target and both bounds panels.
        GameObject newNotif = GameObjectFactory.GetOneFromPrefab(NotifPrefab);
        OffScreenNotifController controller = newNotif.GetComponent<OffScreenNotifController>();
        controller.Init(target, m_defaultPanel, m_selectedPanel);
        
        return controller;
    }
}
