// Stand-in for the MyMemory REST server, which can't be had: see Server_App.
MyMemory.Server.Server_App.Build(args).Run();
