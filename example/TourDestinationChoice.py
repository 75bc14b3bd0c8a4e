# Tour destination choice over the zones, using the logsums of the mode choice script given second.
component = "TourDestinationChoice"
logsumCoefficient = 0.7
sizeColumn = "employment"
inputFile = "tours.csv"
zonesFile = "zones.csv"
skimsFile = "skims.csv"
outputFile = "destination_output.csv"
