// Stand-in for the outside servers the back end and the Tron library call. Not the real
// servers: a small ASP.NET minimal API on 127.0.0.1 that answers from the JSON files in data/.
StandIns.StandInHost.Build(args).Run();
