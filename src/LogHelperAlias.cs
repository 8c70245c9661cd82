// Callers write LogHelper.Collector both inside IxvoNo.Common and under `using IxvoNo.Common;`.
global using LogHelper = IxvoNo.Common.LogHelper;
