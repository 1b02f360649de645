namespace welmeTro.Helpers;

/// <summary>What the setup records about an install: where it is, which version, and the sign-in choices.</summary>
public sealed record InstallRecord(string InstallPath, string Version, bool StartAtSignIn, bool RecordAtSignIn);
