# Tour mode choice: a multinomial logit over three modes. Serves also as the logsum script of
# TourDestinationChoice.py.
component = "TourModeChoiceLogit"
alternatives = ["drive", "transit", "walk"]
constants = [0.0, -1.2, -2.0]
coefficients = [
    {"driveTime": -0.05, "cars": 0.8},
    {"transitTime": -0.04},
    {"walkTime": -0.08},
]
inputFile = "modechoice_tours.csv"
outputFile = "modechoice_output.csv"
