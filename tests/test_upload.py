"""End-to-end tests: the built PrimeUpload.exe under Mono, against both stand-ins in stubs/."""
import json
import os
import re
import shutil
import socket
import sqlite3
import subprocess
import sys
import tempfile
import time
import unittest

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
BUILD = os.path.join(ROOT, "src", "bin", "Release", "net48")
TABLES = ["COMPANY", "CLIENTS", "PERSONS", "OFFICERS", "SHARECAP", "SHAREHOLDERS", "GRPCODE",
          "GRPCODE_DETAILS", "SEALS", "DOCUMENT", "ASC_CLASS", "ASC_CO_TYPE", "UNITS", "UNITS_REGISTER"]
PAST = "20260101 09:00:00"


def rn(table, n):
    return n + 100 * TABLES.index(table)


def free_port():
    with socket.socket() as s:
        s.bind(("127.0.0.1", 0))
        return s.getsockname()[1]


class Upload(unittest.TestCase):
    def setUp(self):
        self.dir = tempfile.mkdtemp()
        self.addCleanup(shutil.rmtree, self.dir)
        self.exe = os.path.join(self.dir, "PrimeUpload.exe")
        shutil.copy(os.path.join(BUILD, "PrimeUpload.exe"), self.exe)
        self.local, self.service = os.path.join(self.dir, "local.db"), os.path.join(self.dir, "service.db")
        self.sql_port, self.ws_port = free_port(), free_port()
        self.sql = self.start("sqlserver.py", self.sql_port, "--db", self.local, "--schema", os.path.join(ROOT, "src", "PrimeLocal.sql"))
        self.start("prime_receiver.py", self.ws_port, "--db", self.service, "--user", "demo:secret", "--user", "other:pw")

    def start(self, stub, port, *args):
        proc = subprocess.Popen([sys.executable, os.path.join(ROOT, "stubs", stub), "--port", str(port), *args],
                                stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
        self.addCleanup(proc.wait)
        self.addCleanup(proc.kill)
        for _ in range(100):
            try:
                socket.create_connection(("127.0.0.1", port)).close()
                return proc
            except OSError:
                time.sleep(0.1)
        self.fail(stub + " did not start")

    def run_exe(self, *args, MaxPageSize="500", ForceTablesSplit="FALSE"):
        with open(os.path.join(BUILD, "PrimeUpload.exe.config")) as f:
            config = f.read().replace("127.0.0.1:8080", "127.0.0.1:%d" % self.ws_port)
        config = config.replace("127.0.0.1,1433", "127.0.0.1,%d" % self.sql_port)
        for key, value in (("MaxPageSize", MaxPageSize), ("ForceTablesSplit", ForceTablesSplit)):
            config = re.sub('key="%s" value="[^"]*"' % key, 'key="%s" value="%s"' % (key, value), config)
        with open(self.exe + ".config", "w") as f:
            f.write(config)
        return subprocess.run(["mono", self.exe, *args], cwd=self.dir, stdin=subprocess.DEVNULL,
                              capture_output=True, text=True, timeout=120).stdout

    def local_sql(self, *statements):
        with sqlite3.connect(self.local) as db:
            for statement in statements:
                db.execute(*statement) if isinstance(statement, tuple) else db.execute(statement)

    def company(self, n, agent):
        """Company Cn and a row in scope of it in each other table (the person through its group); RN is n + 100 * table index."""
        c = "C%d" % n
        rows = {"COMPANY": (c, c + "CL", agent, c + "K", c + "T"), "CLIENTS": (c + "CL",), "PERSONS": (c + "P", c + "G", None, None),
                "OFFICERS": (c + "O", c), "SHAREHOLDERS": (c + "G", c), "GRPCODE": (c + "G",), "GRPCODE_DETAILS": (c + "G",),
                "ASC_CLASS": (c + "K",), "ASC_CO_TYPE": (c + "T",)}
        self.local_sql(*[("INSERT INTO %s VALUES (%s)" % (t, ",".join("?" * (3 + len(rows.get(t, (c,)))))),
                          (rn(t, n), PAST, PAST) + rows.get(t, (c,))) for t in TABLES])

    def held(self, login="demo"):
        """What the service holds for a login: {table: {rn: columns}}."""
        out = {}
        for tbl, number, data in sqlite3.connect(self.service).execute("SELECT tbl, rn, data FROM records WHERE login = ?", (login,)):
            out.setdefault(tbl, {})[number] = json.loads(data)
        return out

    def rns(self, login="demo"):
        return {t: set(rows) for t, rows in self.held(login).items()}

    def assertHolds(self, companies, login="demo"):
        self.assertEqual(self.rns(login), {t: {rn(t, n) for n in companies} for t in TABLES} if companies else {})

    def test_command_line_login(self):
        self.company(1, "A1")
        self.company(2, "A2")
        # A client no company refers to and a person with no link are out of scope.
        self.local_sql("INSERT INTO CLIENTS VALUES (199, '%s', '%s', 'LOOSE')" % (PAST, PAST),
                       "INSERT INTO PERSONS VALUES (299, '%s', '%s', 'LOOSE', NULL, NULL, NULL)" % (PAST, PAST))
        out = self.run_exe("demo", "secret", "-S")
        self.assertIn("COMPLETED PRIME DATA TRANSFER", out)
        self.assertHolds({1, 2})
        self.assertIn("No data to send...", self.run_exe("demo", "secret", "-S"))
        now = time.strftime("%Y%m%d %H:%M:%S")
        self.local_sql(("UPDATE OFFICERS SET UPDATED_ON = ? WHERE RN = 302", (now,)))
        out = self.run_exe("demo", "secret", "-S")
        self.assertEqual(re.findall(r">>>>Found (\d+) records", out), ["0"] * 3 + ["1"] + ["0"] * 10)
        self.assertEqual(self.held()["OFFICERS"][302]["UPDATED_ON"], now)

    def test_agent_code(self):
        self.company(1, "A1")
        self.company(2, "A2")
        out = self.run_exe("demo", "secret", "A1", "-S")
        self.assertEqual(re.findall(r">>>>Found (\d+) records", out), ["1"] * 14)
        self.assertHolds({1})

    def test_login_file(self):
        self.company(1, "A1")
        self.company(2, "A2")
        logins = os.path.join(self.dir, "logins.txt")
        with open(logins, "w") as f:
            f.write("demo|secret|\nother|pw\n")
        self.assertIn("Format error in input file", self.run_exe(logins, "-S"))
        self.assertHolds(set())
        with open(logins, "w") as f:
            f.write("demo|secret|\n\nother|pw|A2\n")
        out = self.run_exe(logins, "-S")
        self.assertIn("PROCESSING 2 of 2. UN:other; AgentCode:A2", out)
        self.assertHolds({1, 2})
        self.assertHolds({2}, login="other")

    def test_split_upload(self):
        for n in range(1, 6):
            self.company(n, "A1")
        out = self.run_exe("demo", "secret", "-S", MaxPageSize="2")
        for page in ("1 to 2", "3 to 4", "5 to 5"):
            self.assertIn("sending COMPANY split up data (%s) to web service..." % page, out)
        self.assertHolds(range(1, 6))
        # A MaxPageSize that is not a number leaves the 500 rows a call.
        out = self.run_exe("other", "pw", "-S", MaxPageSize="abc", ForceTablesSplit="TRUE")
        self.assertEqual(re.findall(r"sending (\w+) data \(5 rows\) to web service", out), TABLES)
        self.assertHolds(range(1, 6), login="other")

    def test_delete_sync(self):
        self.company(1, "A1")
        self.company(2, "A2")
        self.run_exe("demo", "secret", "-S")
        self.local_sql(*["DELETE FROM %s WHERE RN = %d" % (t, rn(t, 2)) for t in TABLES])
        out = self.run_exe("demo", "secret", "-S")
        self.assertIn("Webservice results: ", out)
        self.assertHolds({1})

    def test_company_delete(self):
        self.company(1, "A1")
        self.company(2, "A2")
        self.run_exe("demo", "secret", "-S")
        out = self.run_exe("-D", "demo", "secret", "C1", "A1", "-S")
        self.assertIn("company C1: deleted 1 company and 7 other records", out)
        kept = {t: {rn(t, 2)} if t in ("COMPANY", "OFFICERS", "SHARECAP", "SHAREHOLDERS", "SEALS", "DOCUMENT", "UNITS",
                                       "UNITS_REGISTER") else {rn(t, 1), rn(t, 2)} for t in TABLES}
        self.assertEqual(self.rns(), kept)

    def test_arguments_and_errors(self):
        usage = "> PrimeUpload.exe -D username password CompanyCode AgentCode [-S]"
        self.assertIn(usage, self.run_exe())
        self.assertIn(usage, self.run_exe("-D", "demo", "secret", "C1"))
        self.company(1, "A1")
        out = self.run_exe("demo", "wrong", "-S")
        self.assertIn("Error getting Prime upload times from (http://127.0.0.1:%d/PrimeReceiver.asmx) ::1" % self.ws_port, out)
        self.assertNotIn("Connecting to local database", out)
        self.assertHolds(set())
        self.sql.kill()
        self.sql.wait()
        self.assertIn("error opening Sql connect: ", self.run_exe("demo", "secret", "-S"))
        self.assertHolds(set())


if __name__ == "__main__":
    unittest.main()
