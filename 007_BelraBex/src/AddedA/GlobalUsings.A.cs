// Many files name the enums of 008 as `Enums.X` (Enums.functions, Enums.totAgeing, Enums.LordaliaLogType …)
// with only `using Infrastructure.Common;`, which does not bring the nested namespace into scope.
global using Enums = Infrastructure.Common.Enums;
