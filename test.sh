#!/usr/bin/env bash
# Types into the demo as a user does, against the listener stand-in.
cd "$(dirname "$0")"
export TERM=dumb
dotnet build -v q src >/dev/null && dotnet build -v q stubs/SnpListener >/dev/null || exit 1
log=$(mktemp)
dotnet stubs/SnpListener/bin/Debug/net10.0/SnpListener.dll 9442 secret >"$log" &
trap "kill $!" EXIT
for i in {1..50}; do grep -q Listening "$log" && break; sleep 0.2; done
passed=0 failed=0
check()  # HOST+PORT, PASSWORD (sent once keys are read), LAST LINE, LISTENER OUTPUT
{
	last=$({ printf "$1"; sleep 2; printf "$2"; } | script -qc "dotnet src/bin/Debug/net10.0/SnpSecureDemo.dll" /dev/null | tr -d '\r' | tail -n 1)
	ok=$([ "$last" = "$3" ] && echo 1)
	shift 3
	for text; do grep -qF "$text" "$log" || ok=; done
	[ "$ok" ] && passed=$((passed + 1)) || { failed=$((failed + 1)); echo "FAILED: got $last"; }
}
check '\n\n' 'secrx\x7fet\n' "Success" "title: Hello, world!" "data-foo: bar" "clacks: GNU"
check '.\n\n' 'wrong\n' "Register failed: AuthFailure"
check '\n9443\n' 'secret\n' "Register failed: BadSocket"
check '\nabc\n' '' "Invalid port!"
echo "$passed passed, $failed failed"
[ $failed = 0 ]
