// Stand-in for the vendor's cloud server: the REST API the app calls, state in memory, seeded
// from data.json. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
SmartSensor.Server.ServerApp.Create(args).Run();
