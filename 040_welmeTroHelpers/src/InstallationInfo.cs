namespace welmeTro.Helpers;

public sealed record InstallationInfo( AgentInstallLayout Layout, string Version, InstallChoices Choices );

/// <summary>What the previous install's record said about the two at-sign-in choices.</summary>
/// <param name="StartAtSignIn">Whether the previous install started at sign-in.</param>
/// <param name="RecordAtSignIn">Whether the previous install recorded at sign-in.</param>
public sealed record InstallChoices( bool StartAtSignIn, bool RecordAtSignIn )
  {
  /// <summary>Start at sign-in only, used when there is no record.</summary>
  public static InstallChoices Default { get; } = new InstallChoices( true, false );

  public static InstallChoices From( InstallRecord? record ) =>
      record == null
          ? Default
          : new InstallChoices( record.StartAtSignIn, record.StartAtSignIn && record.RecordAtSignIn );
  }
