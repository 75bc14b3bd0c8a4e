"""Turns a component script into its JSON configuration.

Run as: python ScriptManager.py <script path without extension>
Runs <arg>.py and writes every top-level name that does not start with '_' and whose value
JSON can hold to <arg>.json. A script that fails leaves its traceback, a non-zero exit and no .json.
"""
import json
import runpy
import sys

JSON_TYPES = (str, int, float, bool, type(None), list, dict)


def main(base):
    names = runpy.run_path(base + ".py")
    configuration = {name: value for name, value in names.items()
                     if not name.startswith("_") and isinstance(value, JSON_TYPES)}
    text = json.dumps(configuration, indent=2)
    with open(base + ".json", "w") as output:
        output.write(text)


if __name__ == "__main__":
    main(sys.argv[1])
