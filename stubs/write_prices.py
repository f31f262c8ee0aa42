#!/usr/bin/env python3
"""Writes the sample price store's stubs/data/prices.csv: a made-up close for each symbol in
stubs/data/symbols.csv on every weekday from the first of the month six years ago to yesterday."""
import csv, datetime, math, os

data = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data")
with open(os.path.join(data, "symbols.csv"), encoding="utf-8") as f:
    symbols = {(row["market"], row["stkCode"]): int(row["decimalPoint"]) for row in csv.DictReader(f)}

today = datetime.date.today()
start = datetime.date(today.year - 6, today.month, 1)
with open(os.path.join(data, "prices.csv"), "w", encoding="utf-8", newline="") as f:
    out = csv.writer(f, lineterminator="\n")
    out.writerow(["market", "stkCode", "priceDate", "closedPrice"])
    for number, ((market, code), decimals) in enumerate(sorted(symbols.items())):
        day = start
        while day < today:
            if day.weekday() < 5:
                n = (day - start).days
                price = (50 + 40 * number) * (1 + n / 4000) * (1 + 0.2 * math.sin(n / 60 + number))
                out.writerow([market, code, day.strftime("%Y/%m/%d"), round(price * 10 ** decimals)])
            day += datetime.timedelta(days=1)
