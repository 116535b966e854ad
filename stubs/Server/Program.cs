// Stand-in for the app's server: NopeMode.Server.ServerApp keeps everything in memory.
NopeMode.Server.ServerApp.Build(args).Run();
