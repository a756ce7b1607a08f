// The DatabaseHandlers part (013) is named by most files through `using DatabaseHandlers;`; these files name
// DatabaseHandler and DatabaseInterface.IDatabase without it.
global using DatabaseHandlers;
global using DatabaseInterface = DatabaseHandlers.DatabaseInterface;
