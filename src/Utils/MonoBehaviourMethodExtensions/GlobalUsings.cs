// Files in other namespaces name the interface as MonoBehaviourMethodExtensions.ILateStart and the
// helpers as MonoBehaviourMethodExtensions.MonoUtils; this alias points that name at the one
// namespace for the whole project.
global using MonoBehaviourMethodExtensions = Utils.MonoBehaviourMethodExtensions;
