cd /work/wt-web/002_PrineRexMultisiteManagerService/bin/Debug/net48
export MONO_IOMAP=all
mono-service -l:/tmp/mm.lock PrineRexMultisiteManagerService.exe
sleep 15
ss -ltnp 2>/dev/null | grep mono
PORT=$(grep -o 'Listening on http://127.0.0.1:[0-9]*' /tmp/PrineRexAlternate.log | tail -1 | sed 's/.*://')
echo "internal port $PORT"; ls /tmp/mmdata /tmp/mmdata/webservices 2>&1 | head; 
echo "--- GET /index"; curl -s -i -H 'Accept: application/json' http://127.0.0.1:$PORT/index | head -20
echo; echo "--- GET /sites unauthenticated"; curl -s -i -H 'Accept: application/json' http://127.0.0.1:$PORT/sites | head -12
echo; echo "--- GET /sites basic"; curl -s -i -u DEFAULT_CREDENTIAL_PLACEHOLDER:DEFAULT_CREDENTIAL_PLACEHOLDER -H 'Accept: application/json' http://127.0.0.1:$PORT/sites | head -20
kill $(cat /tmp/mm.lock); sleep 5
grep -v WebProxy /tmp/PrineRexAlternate.log | cut -c1-300 | tail -25
