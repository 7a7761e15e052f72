@rem Stand-in for the rage tools' SetupEnvironmentForRageAndMaya batch file, which lies beside
@rem rageCleanMayaFileOfUnknowns.exe: the Maya stand-ins need no environment.
@echo Environment for rage and Maya set up.
