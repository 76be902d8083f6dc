// Stand-in for the calendar server that the prayer-calendar app calls
// (http://calendar-api.example/api/days/...). Run with --urls to choose where it listens.
using CalendarApi;

Server.Build(args).Run();
