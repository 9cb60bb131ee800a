#pragma warning disable 1591

namespace TinyIoC
{
    /// <summary>
    /// Action to take when resolving a type that is not registered
    /// </summary>
    public enum UnregisteredResolutionActions
    {
        /// <summary>
        /// Attempts to construct a type even when it has no registration.
        /// </summary>
        AttemptResolve,

        Fail,

        /// <summary>
        /// Attempts unregistered resolution only for generic types.
        /// </summary>
        GenericsOnly
    }

    /// <summary>
    /// Action to take when registering a type that is already registered
    /// </summary>
    public enum DuplicateImplementationActions
    {
        /// <summary>
        /// A new registration replaces the existing one.
        /// </summary>
        RegisterSingle,

        /// <summary>
        /// Every implementation is kept, so all of them can be resolved together.
        /// </summary>
        RegisterMultiple,

        Fail
    }

    /// <summary>
    /// Action to take when resolving a named instance fails
    /// </summary>
    public enum NamedResolutionFailureActions
    {
        /// <summary>
        /// Attempt resolution by type only (will still fail if resolving the type fails)
        /// </summary>
        AttemptUnnamedResolution,

        Fail
    }
}

#pragma warning restore 1591
